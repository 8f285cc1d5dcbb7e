/*
 * Binds a checklist block to the view through one child view-model per item, each wrapping the
 * very item object stored in the block, so edits write straight into the model. The block keeps
 * its Items collection and the model's list in the same order by adding and removing on both
 * together. Text and IsChecked edits call back into the parent, which re-announces the counts and
 * then raises the base content-modified notice.
 */
using DataReporting.Models;
using System.Collections.ObjectModel;
using System.Linq;
using DataAcquisition.ViewModels;

namespace DataReporting.ViewModels.Blocks
{
    /// <summary>
    /// ViewModel for a single item in a checklist block.
    /// </summary>
    public class ChecklistItemViewModel : BaseViewModel
    {
        private readonly ChecklistItem _model;
        /// <summary>
        /// The owning block, told of edits so that its counts and modified state follow.
        /// </summary>
        private readonly ChecklistBlockViewModel _parent;

        public ChecklistItemViewModel(ChecklistItem model, ChecklistBlockViewModel parent)
        {
            _model = model;
            _parent = parent;
        }

        public string Text
        {
            get => _model.Text;
            // Writes through to the model and notifies only on a real change; the parent is told
            // last, after this item's own binding has updated.
            set { if (_model.Text == value) return; _model.Text = value; OnPropertyChanged(nameof(Text)); _parent.RaiseContentModified(); }
        }

        public bool IsChecked
        {
            get => _model.IsChecked;
            set { if (_model.IsChecked == value) return; _model.IsChecked = value; OnPropertyChanged(nameof(IsChecked)); _parent.RaiseContentModified(); }
        }

        public string Category
        {
            get => _model.Category;
            set { if (_model.Category == value) return; _model.Category = value; OnPropertyChanged(nameof(Category)); }
        }

        public ChecklistItem Model => _model;
    }

    /// <summary>
    /// ViewModel for a checklist block in the report.
    /// </summary>
    public class ChecklistBlockViewModel : BlockViewModel
    {
        private ChecklistBlock CheckModel => (ChecklistBlock)Model;

        public ChecklistBlockViewModel(ChecklistBlock model)
        {
            Model = model;
            Items = new ObservableCollection<ChecklistItemViewModel>();
            // A model without an item list yields an empty collection here rather than an
            // exception.
            if (model.Items != null)
            {
                foreach (var item in model.Items)
                    Items.Add(new ChecklistItemViewModel(item, this));
            }
            AddItemCommand = new RelayCommand(ExecuteAddItem);
            // The can-execute check keeps remove disabled until an item is passed as the
            // parameter.
            RemoveItemCommand = new RelayCommand<ChecklistItemViewModel>(ExecuteRemoveItem,
                itemVm => itemVm != null);
        }

        public ObservableCollection<ChecklistItemViewModel> Items { get; }

        public RelayCommand AddItemCommand { get; }
        public RelayCommand<ChecklistItemViewModel> RemoveItemCommand { get; }

        public override string DisplayTitle => Title;

        public string Title
        {
            get => CheckModel.Title;
            set
            {
                if (CheckModel.Title == value) return;
                CheckModel.Title = value;
                OnPropertyChanged(nameof(Title));
                RaiseContentModified();
            }
        }

        public string Description
        {
            get => CheckModel.Description;
            set
            {
                if (CheckModel.Description == value) return;
                CheckModel.Description = value;
                OnPropertyChanged(nameof(Description));
                RaiseContentModified();
            }
        }

        /// <summary>
        /// Counted on each read rather than stored; three items with two ticked give 2, and
        /// TotalCount gives 3.
        /// </summary>
        public int CheckedCount => Items.Count(i => i.IsChecked);
        public int TotalCount => Items.Count;

        /// <summary>
        /// Exposes the protected base method to the item view-models, which call it on edits.
        /// Every edit, add and remove also re-announces the counts.
        /// </summary>
        internal void RaiseContentModified()
        {
            OnPropertyChanged(nameof(CheckedCount));
            OnPropertyChanged(nameof(TotalCount));
            base.RaiseContentModified();
        }

        private void ExecuteAddItem()
        {
            var model = new ChecklistItem { Text = "New item" };
            // The same new object goes into both the model list and the wrapping view-model, so
            // the two lists stay aligned.
            CheckModel.Items.Add(model);
            Items.Add(new ChecklistItemViewModel(model, this));
            RaiseContentModified();
        }

        private void ExecuteRemoveItem(ChecklistItemViewModel itemVm)
        {
            if (itemVm == null) return;
            // Removes the wrapped model object by reference, then its view-model, then
            // re-announces the counts; an item in neither list leaves both unchanged.
            CheckModel.Items.Remove(itemVm.Model);
            Items.Remove(itemVm);
            RaiseContentModified();
        }
    }
}

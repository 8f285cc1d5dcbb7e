/*
 * Binds a signature block to the view as a title and an editable list of signatory rows. Each row
 * view-model wraps the same entry object stored in the block and writes edits straight into it. It
 * then calls the parent, which re-announces the signed and total counts before raising the base
 * content-modified notice. The Entries collection and the model's list change together, so they
 * stay in the same order.
 */
using DataReporting.Models;
using System.Collections.ObjectModel;
using System.Linq;
using DataAcquisition.ViewModels;

namespace DataReporting.ViewModels.Blocks
{
    /// <summary>
    /// ViewModel for a single signature entry row.
    /// </summary>
    public class SignatureEntryViewModel : BaseViewModel
    {
        private readonly SignatureEntry _model;
        /// <summary>
        /// The owning block, called after every field edit so that its counts and modified state
        /// follow.
        /// </summary>
        private readonly SignatureBlockViewModel _parent;

        public SignatureEntryViewModel(SignatureEntry model, SignatureBlockViewModel parent)
        {
            _model = model;
            _parent = parent;
        }

        public string Name
        {
            get => _model.Name;
            set { if (_model.Name == value) return; _model.Name = value; OnPropertyChanged(nameof(Name)); _parent.RaiseContentModified(); }
        }

        public string Role
        {
            get => _model.Role;
            set { if (_model.Role == value) return; _model.Role = value; OnPropertyChanged(nameof(Role)); _parent.RaiseContentModified(); }
        }

        public string Company
        {
            get => _model.Company;
            set { if (_model.Company == value) return; _model.Company = value; OnPropertyChanged(nameof(Company)); _parent.RaiseContentModified(); }
        }

        public string Date
        {
            get => _model.Date;
            set { if (_model.Date == value) return; _model.Date = value; OnPropertyChanged(nameof(Date)); _parent.RaiseContentModified(); }
        }

        public bool IsSigned
        {
            get => _model.IsSigned;
            // Toggling the flag changes the parent's SignedCount, which is then re-announced
            // through the parent call that ends this setter.
            set { if (_model.IsSigned == value) return; _model.IsSigned = value; OnPropertyChanged(nameof(IsSigned)); _parent.RaiseContentModified(); }
        }

        public string SignatureNote
        {
            get => _model.SignatureNote;
            set { if (_model.SignatureNote == value) return; _model.SignatureNote = value; OnPropertyChanged(nameof(SignatureNote)); _parent.RaiseContentModified(); }
        }

        public SignatureEntry Model => _model;
    }

    /// <summary>
    /// ViewModel for a signature block in the report.
    /// </summary>
    public class SignatureBlockViewModel : BlockViewModel
    {
        private SignatureBlock SigModel => (SignatureBlock)Model;

        public SignatureBlockViewModel(SignatureBlock model)
        {
            Model = model;
            Entries = new ObservableCollection<SignatureEntryViewModel>();
            // An entry list of null gives an empty collection here rather than an exception.
            if (model.Entries != null)
            {
                foreach (var entry in model.Entries)
                    Entries.Add(new SignatureEntryViewModel(entry, this));
            }
            AddEntryCommand = new RelayCommand(ExecuteAddEntry);
            // Remove stays disabled while no entry is supplied as the parameter.
            RemoveEntryCommand = new RelayCommand<SignatureEntryViewModel>(ExecuteRemoveEntry,
                entryVm => entryVm != null);
        }

        public ObservableCollection<SignatureEntryViewModel> Entries { get; }

        public RelayCommand AddEntryCommand { get; }
        public RelayCommand<SignatureEntryViewModel> RemoveEntryCommand { get; }

        public override string DisplayTitle => Title;

        /// <summary>
        /// Recounted on each read; with four entries of which one is signed, this gives 1, and
        /// TotalCount gives 4.
        /// </summary>
        public int SignedCount => Entries.Count(e => e.IsSigned);
        public int TotalCount => Entries.Count;

        public string Title
        {
            get => SigModel.Title;
            set
            {
                if (SigModel.Title == value) return;
                SigModel.Title = value;
                OnPropertyChanged(nameof(Title));
                RaiseContentModified();
            }
        }

        /// <summary>
        /// Exposes the protected base method to the entry view-models. Every edit, add and remove
        /// also re-announces the counts.
        /// </summary>
        internal void RaiseContentModified()
        {
            OnPropertyChanged(nameof(SignedCount));
            OnPropertyChanged(nameof(TotalCount));
            base.RaiseContentModified();
        }

        private void ExecuteAddEntry()
        {
            // A new row starts with a placeholder name and role, an empty company and today's
            // local date as yyyy-MM-dd text, matching the string-typed Date field.
            var model = new SignatureEntry
            {
                Name = "Name",
                Role = "Role",
                Company = string.Empty,
                Date = System.DateTime.Now.ToString("yyyy-MM-dd")
            };
            // The same new object goes into the model list and into its view-model, so both lists
            // stay aligned.
            SigModel.Entries.Add(model);
            Entries.Add(new SignatureEntryViewModel(model, this));
            RaiseContentModified();
        }

        private void ExecuteRemoveEntry(SignatureEntryViewModel entryVm)
        {
            if (entryVm == null) return;
            // Removes the entry by object reference from the model list, then from the view
            // collection; a row in neither list changes nothing, but the counts are still
            // re-announced.
            SigModel.Entries.Remove(entryVm.Model);
            Entries.Remove(entryVm);
            RaiseContentModified();
        }
    }
}

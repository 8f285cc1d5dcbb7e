using System.Windows;
using System.Windows.Controls;
using DataReporting.ViewModels.Blocks;

namespace DataReporting.Views.Blocks
{
    public partial class ChecklistBlockView : UserControl
    {
        private ChecklistBlockViewModel _viewModel;

        public ChecklistBlockView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can run again when the view re-enters the tree, so the click handler is
            // removed before it is added and is attached only once.
            _viewModel = DataContext as ChecklistBlockViewModel;
            if (_viewModel == null) return;

            // Handle remove item via command with parameter
            RemoveHandler(Button.ClickEvent, new RoutedEventHandler(OnItemButtonClick));
            AddHandler(Button.ClickEvent, new RoutedEventHandler(OnItemButtonClick));
        }

        private void OnItemButtonClick(object sender, RoutedEventArgs e)
        {
            var button = e.OriginalSource as Button;
            if (button == null) return;

            // The remove button runs its own Command binding on click, so this handler executes
            // the command only for a button without one.
            if (button.Name == "BtnRemoveItem" && button.Command == null)
            {
                // Each row's CommandParameter is bound to its own item, so this is the row that
                // was clicked.
                var item = button.CommandParameter as ChecklistItemViewModel;
                if (item != null && _viewModel != null)
                {
                    _viewModel.RemoveItemCommand.Execute(item);
                }
            }
        }
    }
}

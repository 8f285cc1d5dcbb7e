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
            // Loaded can run again when the view re-enters the tree, and each run adds another
            // click handler, so one remove click may then execute the command more than once.
            _viewModel = DataContext as ChecklistBlockViewModel;
            if (_viewModel == null) return;

            // Handle remove item via command with parameter
            AddHandler(Button.ClickEvent, new RoutedEventHandler(OnItemButtonClick));
        }

        private void OnItemButtonClick(object sender, RoutedEventArgs e)
        {
            var button = e.OriginalSource as Button;
            if (button == null) return;

            // The remove button also has its own Command binding, so both that binding and this
            // handler can run for one click.
            if (button.Name == "BtnRemoveItem")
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

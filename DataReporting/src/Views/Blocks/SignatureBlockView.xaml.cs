using System.Windows;
using System.Windows.Controls;
using DataReporting.ViewModels.Blocks;

namespace DataReporting.Views.Blocks
{
    public partial class SignatureBlockView : UserControl
    {
        private SignatureBlockViewModel _viewModel;

        public SignatureBlockView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Returns before hooking clicks when the DataContext is not a signature block, so no
            // handler is added then.
            _viewModel = DataContext as SignatureBlockViewModel;
            if (_viewModel == null) return;

            // Loaded runs again when the view re-enters the tree, so the handler is removed
            // before it is added and is attached only once.
            RemoveHandler(Button.ClickEvent, new RoutedEventHandler(OnItemButtonClick));
            AddHandler(Button.ClickEvent, new RoutedEventHandler(OnItemButtonClick));
        }

        private void OnItemButtonClick(object sender, RoutedEventArgs e)
        {
            var button = e.OriginalSource as Button;
            if (button == null) return;

            // The remove button's Command binding also fires on click, so this path removes the
            // entry only for a button without one.
            if (button.Name == "BtnRemoveEntry" && button.Command == null)
            {
                // Each row's CommandParameter is bound to its own entry.
                var entry = button.CommandParameter as SignatureEntryViewModel;
                if (entry != null && _viewModel != null)
                {
                    _viewModel.RemoveEntryCommand.Execute(entry);
                }
            }
        }
    }
}

/*
 * Lists a report's saved revisions from the editor view model and lets the user restore the
 * selected one. The Restore button is enabled whenever a revision is selected. Restoring passes
 * that revision to the view model's command and then closes the dialog.
 */
using System.Windows;
using System.Windows.Input;
using DataReporting.ViewModels;
using DataReporting.Models;

namespace DataReporting.Views.Dialogs;

public partial class RevisionHistoryDialog : Window
{
    private readonly ReportEditorViewModel _vm;

    public RevisionHistoryDialog(ReportEditorViewModel vm)
    {
        _vm = vm;
        InitializeComponent();
        RevisionsListView.ItemsSource = _vm.Revisions;
        RevisionsListView.SelectionChanged += RevisionsListView_SelectionChanged;
    }

    private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

    private void ChromeCloseButton_Click(object sender, RoutedEventArgs e) => Close();

    private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

    private void BtnRestore_Click(object sender, RoutedEventArgs e)
    {
        if (RevisionsListView.SelectedItem is not ReportRevision rev)
            return;

        // The dialog closes straight after the command runs, and the restore itself is carried out
        // by the view model.
        _vm.RestoreRevisionCommand.Execute(rev);
        Close();
    }

    private void RevisionsListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) =>
        BtnRestore.IsEnabled = RevisionsListView.SelectedItem != null;
}

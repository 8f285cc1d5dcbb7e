/*
 * Hosts the settings view model in a three-page dialog (app settings, about, license) and switches
 * pages by collapsing every page view except the selected one. The constructor gives the view
 * model a CloseAction delegate, so the view model can close the window itself. The Save and Cancel
 * buttons run the matching view-model command when it can execute; otherwise they just close the
 * window. ShowSettings opens the dialog modally over the given owner.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataAcquisition.Services.Themes;
using DataReporting.Services;
using DataReporting.ViewModels;

namespace DataReporting.Views
{
    public partial class DataReportingSettingsWindow : Window
    {
        public DataReportingSettingsViewModel SettingsViewModel { get; private set; }

        public DataReportingSettingsWindow(DataReportingSettingsViewModel viewModel)
        {
            SettingsViewModel = viewModel;
            InitializeComponent();
            DataContext = viewModel;
            SettingsViewModel.CloseAction = () => Close();
            ShowPage(PageId.AppSettings);
        }

        public static void ShowSettings(DataReportingSettingsViewModel vm, Window owner)
        {
            var dlg = new DataReportingSettingsWindow(vm) { Owner = owner };
            dlg.ShowDialog();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove throws if the left button is no longer pressed when it runs, and the
                // empty catch discards that.
                try { DragMove(); } catch { }
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // If SaveCommand is null or cannot execute, the button closes the window without
            // saving.
            if (SettingsViewModel?.SaveCommand?.CanExecute(null) == true)
                SettingsViewModel.SaveCommand.Execute(null);
            else
                Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsViewModel?.CancelCommand?.CanExecute(null) == true)
                SettingsViewModel.CancelCommand.Execute(null);
            else
                Close();
        }

        private void NavAppSettings_Checked(object sender, RoutedEventArgs e) => ShowPage(PageId.AppSettings);
        private void NavAbout_Checked      (object sender, RoutedEventArgs e) => ShowPage(PageId.About);
        private void NavLicense_Checked    (object sender, RoutedEventArgs e) => ShowPage(PageId.License);

        private enum PageId { AppSettings, About, License }

        private void ShowPage(PageId page)
        {
            // Guards against calls that arrive before the named page views exist, such as a nav
            // Checked event raised while InitializeComponent is still building the tree.
            if (AppSettingsView == null) return;

            AppSettingsView.Visibility =
                page == PageId.AppSettings ? Visibility.Visible : Visibility.Collapsed;
            AboutView.Visibility =
                page == PageId.About ? Visibility.Visible : Visibility.Collapsed;
            LicenseView.Visibility =
                page == PageId.License ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

/*
 * Code-behind for the modal settings dialog, which shows one of six page views at a time as the
 * user checks the navigation buttons. The constructor uses the given settings view model, or
 * builds a default one, and binds it. It also gives the view model a CloseAction that closes this
 * window. It opens on the Display page when the license status is exactly "Active" and forces the
 * License page otherwise. A LicenseStatusChanged subscription updates the view model and switches
 * to Display once activation succeeds; OnClosed removes it. The Save and Cancel buttons defer to
 * the view model's commands and simply close when a command cannot run.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DataAnalysis.Services;
using DataAnalysis.ViewModels;

namespace DataAnalysis.Views
{
    public partial class DataAnalysisSettingsWindow : Window
    {
        /// <summary>
        /// Each value maps to exactly one named view in ShowPage.
        /// </summary>
        private enum PageId { License, Display, Playback, Files, Appearance, About }

        private LicenseSettingsViewModel _licenseViewModel;

        public DataAnalysisSettingsViewModel SettingsViewModel { get; private set; }

        public DataAnalysisSettingsWindow(LicenseSettingsViewModel licenseViewModel,
                                          DataAnalysisSettingsViewModel settingsViewModel)
        {
            // A null argument falls back to a fresh view model backed by a new
            // DataAnalysisSettingsService.
            SettingsViewModel = settingsViewModel
                                    ?? new DataAnalysisSettingsViewModel(new DataAnalysisSettingsService());
            InitializeComponent();
            DataContext = SettingsViewModel;

            _licenseViewModel = licenseViewModel;
            // When no license view model is given, LicenseView keeps the DataContext it inherits
            // from the window.
            if (licenseViewModel != null)
                LicenseView.DataContext = licenseViewModel;

            // This lets the view model's own code close this window without a reference to it.
            SettingsViewModel.CloseAction = () => Close();

            // A null license view model yields null, which is not "Active", so the window starts
            // unlicensed.
            bool isActive = _licenseViewModel?.LicenseStatus == "Active";
            SettingsViewModel.SetLicenseStatus(isActive);

            if (isActive)
                ShowPage(PageId.Display);
            else
            {
                // Checking NavLicense raises NavLicense_Checked, which also shows the License
                // page. The explicit ShowPage still covers the case where the button was already
                // checked and no event fires.
                NavLicense.IsChecked = true;
                ShowPage(PageId.License);
            }

            // The subscription lives until OnClosed removes it.
            if (_licenseViewModel != null)
                _licenseViewModel.LicenseStatusChanged += OnLicenseStatusChanged;
        }

        public DataAnalysisSettingsWindow(LicenseSettingsViewModel licenseViewModel)
            : this(licenseViewModel, new DataAnalysisSettingsViewModel(new DataAnalysisSettingsService()))
        {
        }

        // ── Static launcher ───────────────────────────────────────────────────

        public static void ShowSettings(LicenseSettingsViewModel licenseViewModel, Window owner)
        {
            // ShowDialog blocks the caller until the window closes.
            var win = new DataAnalysisSettingsWindow(licenseViewModel) { Owner = owner };
            win.ShowDialog();
        }

        public static void ShowSettings(LicenseSettingsViewModel licenseViewModel,
                                        DataAnalysisSettingsViewModel settingsViewModel,
                                        Window owner)
        {
            var win = new DataAnalysisSettingsWindow(licenseViewModel, settingsViewModel) { Owner = owner };
            win.ShowDialog();
        }

        // ── Window events ─────────────────────────────────────────────────────

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove throws InvalidOperationException when the left button is no longer
                // pressed, so the exception is swallowed.
                try { DragMove(); } catch { /* ignore */ }
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // When the command cannot run, the window closes without saving.
            if (SettingsViewModel != null && SettingsViewModel.SaveCommand.CanExecute(null))
                SettingsViewModel.SaveCommand.Execute(null);
            else
                Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsViewModel != null && SettingsViewModel.CancelCommand.CanExecute(null))
                SettingsViewModel.CancelCommand.Execute(null);
            else
                Close();
        }

        // ── Nav handlers ──────────────────────────────────────────────────────

        private void NavLicense_Checked(object sender, RoutedEventArgs e)
        {
            ShowPage(PageId.License);
        }

        private void NavDisplay_Checked(object sender, RoutedEventArgs e)
        {
            ShowPage(PageId.Display);
        }

        private void NavPlayback_Checked(object sender, RoutedEventArgs e)
        {
            ShowPage(PageId.Playback);
        }

        private void NavFiles_Checked(object sender, RoutedEventArgs e)
        {
            ShowPage(PageId.Files);
        }

        private void NavAppearance_Checked(object sender, RoutedEventArgs e)
        {
            ShowPage(PageId.Appearance);
        }

        private void NavAbout_Checked(object sender, RoutedEventArgs e)
        {
            ShowPage(PageId.About);
        }

        private void ShowPage(PageId page)
        {
            // If any page view is still null, for example when a Checked handler fires while
            // InitializeComponent is still building elements, nothing changes.
            if (LicenseView == null)     return;
            if (DisplayView == null)     return;
            if (PlaybackView == null)    return;
            if (FilesView == null)       return;
            if (AppearanceView == null)  return;
            if (AboutView == null)       return;

            // Exactly one view ends up Visible, and the other five collapse.
            LicenseView.Visibility    = page == PageId.License    ? Visibility.Visible : Visibility.Collapsed;
            DisplayView.Visibility    = page == PageId.Display    ? Visibility.Visible : Visibility.Collapsed;
            PlaybackView.Visibility   = page == PageId.Playback   ? Visibility.Visible : Visibility.Collapsed;
            FilesView.Visibility      = page == PageId.Files      ? Visibility.Visible : Visibility.Collapsed;
            AppearanceView.Visibility = page == PageId.Appearance ? Visibility.Visible : Visibility.Collapsed;
            AboutView.Visibility      = page == PageId.About      ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnLicenseStatusChanged(object sender, EventArgs e)
        {
            // Only a change to "Active" switches pages. Losing activation updates the view model
            // but leaves the current page showing.
            bool isActive = _licenseViewModel?.LicenseStatus == "Active";
            SettingsViewModel.SetLicenseStatus(isActive);
            if (isActive)
            {
                // Checking NavDisplay raises its Checked handler, and the direct ShowPage covers
                // the already-checked case.
                NavDisplay.IsChecked = true;
                ShowPage(PageId.Display);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Detaching here stops the license view model from holding a reference to, and calling
            // into, a closed window.
            if (_licenseViewModel != null)
                _licenseViewModel.LicenseStatusChanged -= OnLicenseStatusChanged;
            base.OnClosed(e);
        }

        // ── Rendered ──────────────────────────────────────────────────────────
        protected override void OnContentRendered(EventArgs e)
        {
            // This adds nothing beyond the base behaviour.
            base.OnContentRendered(e);
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataAnalysis.Services;
using DataAnalysis.ViewModels;
using DataAnalysis.Views.Controls;
using SciChart.Charting.Visuals.Annotations;

namespace DataAnalysis.Views
{
    /// <summary>
    /// Main window of Data Analysis: channel list, playback and one tab per analysis. The view
    /// model is a singleton that outlives the window, so closing only detaches from it.
    /// </summary>
    public partial class DataAnalysisWindow : Window
    {
        private readonly DataAnalysisViewModel _viewModel;
        private readonly LicenseSettingsViewModel? _licenseViewModel;

        public DataAnalysisWindow(DataAnalysisViewModel viewModel, LicenseSettingsViewModel? licenseSettingsViewModel)
        {
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            _licenseViewModel = licenseSettingsViewModel;

            InitializeComponent();
            DataContext = viewModel;

            // The footer shows the licence badge, and is hidden when there is no licence view model.
            LicenseFooter.DataContext = licenseSettingsViewModel;
            if (licenseSettingsViewModel == null)
                LicenseFooter.Visibility = Visibility.Collapsed;
            else
                licenseSettingsViewModel.LicenseStatusChanged += OnLicenseStatusChanged;

            // The playback cursor lives in the chart view model's annotation list.
            foreach (IAnnotation annotation in viewModel.Chart.Annotations)
                TimeChart.Annotations.Add(annotation);
            viewModel.Chart.FitYRequested += OnFitYRequested;

            AddChartMenu(TimeChart, "Time chart");
            AddChartMenu(FftChart, "FFT");
            AddChartMenu(SpectrogramChart, "Spectrogram");
            AddChartMenu(EnvelopeChart, "Envelope");
            AddChartMenu(EnvelopeSpectrumChart, "Envelope spectrum");
            AddChartMenu(OrbitChart, "Orbit");
            AddChartMenu(TrendChart, "Trend");
            AddChartMenu(CampbellChart, "Campbell diagram");
            AddChartMenu(OrderChart, "Order tracking");

            Closed += OnClosed;
        }

        /// <summary>
        /// Gives a chart the "Send to report" menu; the item shows only while a report is open.
        /// </summary>
        private static void AddChartMenu(FrameworkElement surface, string chartName)
        {
            var item = new MenuItem { Header = "Send to report", Tag = "SendToReport" };
            item.Click += (s, e) => ChartContextMenuService.SendToReport(surface, chartName);
            var menu = new ContextMenu();
            menu.Items.Add(item);
            menu.Opened += (s, e) => ChartContextMenuService.OnContextMenuOpened(menu);
            surface.ContextMenu = menu;
        }

        private void OnFitYRequested(object? sender, EventArgs e) => TimeChart.ZoomExtentsY();

        private void OnLicenseStatusChanged(object? sender, EventArgs e) => _viewModel.RefreshLicenseState();

        /// <summary>
        /// Detaches from the view models, which stay alive for the next opening of the window.
        /// </summary>
        private void OnClosed(object? sender, EventArgs e)
        {
            _viewModel.Chart.FitYRequested -= OnFitYRequested;
            foreach (IAnnotation annotation in _viewModel.Chart.Annotations)
                TimeChart.Annotations.Remove(annotation);
            if (_licenseViewModel != null)
                _licenseViewModel.LicenseStatusChanged -= OnLicenseStatusChanged;
            // The table view unsubscribes from its view model when its DataContext goes.
            TableView.DataContext = null;
        }

        private void TimeChart_PreviewMouseDown(object sender, MouseButtonEventArgs e) =>
            _viewModel.Chart.SetUserInteracting(true);

        private void TimeChart_PreviewMouseUp(object sender, MouseButtonEventArgs e) =>
            _viewModel.Chart.SetUserInteracting(false);

        private void CursorsCheckBox_Changed(object sender, RoutedEventArgs e) =>
            TableView.SetCursorsEnabled(((CheckBox)sender).IsChecked == true);

        /// <summary>
        /// Opens the settings with the licence page; saved settings are taken into use (a licence
        /// change reaches the view model through LicenseStatusChanged).
        /// </summary>
        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            var settingsViewModel = new DataAnalysisSettingsViewModel(new DataAnalysisSettingsService());
            settingsViewModel.SettingsSaved += (s, args) => _viewModel.ApplySettings(
                settingsViewModel.DefaultPlaybackSpeed, settingsViewModel.AutoPlayOnOpen, settingsViewModel.DefaultTdmsFolder);
            // The settings window takes a null licence view model and then stays on its licence page.
            DataAnalysisSettingsWindow.ShowSettings(_licenseViewModel!, settingsViewModel, this);
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click toggles maximise, and a single press drags the window.
            if (e.ClickCount == 2)
                WindowState = WindowState == WindowState.Maximized
                    ? WindowState.Normal : WindowState.Maximized;
            else
                DragMove();
        }

        /// <summary>Back closes only this window.</summary>
        private void BtnBackToAppSelection_Click(object sender, RoutedEventArgs e) => Close();

        private void MinimizeButton_Click(object sender, RoutedEventArgs e) =>
            WindowState = WindowState.Minimized;

        private void MaximizeButton_Click(object sender, RoutedEventArgs e) =>
            WindowState = WindowState == WindowState.Maximized
                ? WindowState.Normal : WindowState.Maximized;

        /// <summary>Unlike Back, the X button shuts down the whole application.</summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e) =>
            Application.Current.Shutdown();
    }
}

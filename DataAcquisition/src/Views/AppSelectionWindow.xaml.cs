/*
 * Shows a tile for each entry of LicenseConstants.ALL_APPLICATIONS and opens a module window when
 * one is clicked. A click maps the tile's application id to a window factory in WindowManager. Ids
 * without a factory, and factories the shell has not set, open nothing. An exception thrown by the
 * factory is logged and shown in a CustomMessageWindow titled with the application's name.
 */
using System;
using System.Windows;
using DataAcquisition.Helpers;
using DataAcquisition.Services.Licensing;
using DataAcquisition.Services.Navigation;
using DataAcquisition.Views.CustomMessageWindows;

namespace DataAcquisition.Views
{
    /// <summary>
    /// One tile per application; Data Analysis and Data Reporting open their windows through WindowManager.
    /// The acquisition application is not part of this program, so its tile opens nothing.
    /// </summary>
    public partial class AppSelectionWindow : Window
    {
        private readonly IServiceProvider _services;

        public AppSelectionWindow(IServiceProvider services)
        {
            _services = services;
            InitializeComponent();
            Tiles.ItemsSource = LicenseConstants.ALL_APPLICATIONS;
        }

        private void Tile_Click(object sender, RoutedEventArgs e)
        {
            var app = (ApplicationDefinition)((FrameworkElement)sender).DataContext;
            Func<IServiceProvider, Window>? factory = app.Id switch
            {
                LicenseConstants.FEATURE_DATA_ANALYSIS => WindowManager.DataAnalysisWindowFactory,
                LicenseConstants.FEATURE_DATA_REPORTING => WindowManager.DataReportingWindowFactory,
                _ => null
            };
            try
            {
                // The window the factory returns is not used here.
                factory?.Invoke(_services);
            }
            catch (Exception ex)
            {
                DebugHelper.LogException("AppSelectionVM", ex, app.Id);
                new CustomMessageWindow { Title = app.DisplayName, Message = ex.Message, IconType = MessageBoxImage.Error }.ShowDialog();
            }
        }
    }
}

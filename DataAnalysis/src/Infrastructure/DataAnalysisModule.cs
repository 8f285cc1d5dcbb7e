/*
 * Wires the DataAnalysis services and view models into a dependency-injection collection, then
 * builds and shows the analysis window from the resulting provider. Register must have run on the
 * collection that built the provider, or OpenWindow's required resolve of DataAnalysisViewModel
 * throws. The static LicenseService.CurrentProductId is shared state, so it is set before any
 * licence view model is created and again on each window activation. ILicenseService is not
 * registered here, so both licence-dependent resolves depend on a registration made elsewhere.
 */
using System;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using DataAnalysis.Services;
using DataAnalysis.ViewModels;
using DataAnalysis.Views;
using DataAcquisition.Helpers;
using DataAcquisition.Services.Licensing;

namespace DataAnalysis.Infrastructure
{
    public static class DataAnalysisModule
    {
        /// <summary>
        /// Services are singletons, so every consumer resolved from one provider shares the same
        /// loader, replay, statistics and settings instance.
        /// </summary>
        public static void Register(IServiceCollection services)
        {
            if (services == null) throw new ArgumentNullException(nameof(services));

            DebugHelper.Log(DebugLevel.Info, "DataAnalysisModule", "Registering DataAnalysis services...");

            services.AddSingleton<ITdmsLoaderService, TdmsLoaderService>();
            // Consumers asking for IAnalysisDataService receive the TdmsReplayService
            // implementation.
            services.AddSingleton<IAnalysisDataService, TdmsReplayService>();
            services.AddSingleton<IStatisticsService, StatisticsService>();
            services.AddSingleton<IDataAnalysisSettingsService, DataAnalysisSettingsService>();

            services.AddTransient(sp =>
                new DataAnalysisSettingsViewModel(
                    sp.GetRequiredService<IDataAnalysisSettingsService>()));

            // GetService rather than GetRequiredService lets this view model be built with a null
            // licence service when none is registered; the LicenseSettingsViewModel factory below
            // has no such fallback.
            services.AddSingleton(sp =>
                new DataAnalysisViewModel(
                    sp.GetRequiredService<ITdmsLoaderService>(),
                    sp.GetRequiredService<IAnalysisDataService>(),
                    sp.GetService(typeof(ILicenseService)) as ILicenseService));

            services.AddSingleton<StatisticsViewModel>();

            services.AddTransient(sp =>
                new LicenseSettingsViewModel(
                    sp.GetRequiredService<ILicenseService>()));

            DebugHelper.Log(DebugLevel.Info, "DataAnalysisModule", "DataAnalysis services registered.");
        }

        public static DataAnalysisWindow OpenWindow(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null) throw new ArgumentNullException(nameof(serviceProvider));

            // Set this BEFORE resolving LicenseSettingsViewModel so
            // LicenseService.CurrentProductId is correct when it is created.
            LicenseService.CurrentProductId = "DataAnalysis";

            // This view model is a singleton, so repeated OpenWindow calls give each new window
            // the same instance.
            var viewModel = serviceProvider.GetRequiredService<DataAnalysisViewModel>();

            LicenseSettingsViewModel licenseSettingsViewModel = null;
            // The LicenseSettingsViewModel factory throws when ILicenseService is unregistered;
            // catching here lets the window open with a null licence view model instead.
            try
            {
                licenseSettingsViewModel =
                    serviceProvider.GetService(typeof(LicenseSettingsViewModel)) as LicenseSettingsViewModel;
            }
            catch (Exception ex)
            {
                DebugHelper.Log(DebugLevel.Error, "DataAnalysisModule", $"LicenseSettingsViewModel not available: {ex.Message}");
            }

            var licenseService = serviceProvider.GetService(typeof(ILicenseService)) as ILicenseService;
            licenseService?.CheckInWithServerInBackground();

            var window = new DataAnalysisWindow(viewModel, licenseSettingsViewModel);
            // Set again whenever the window is activated, so licence actions act for this module.
            window.Activated += (s, e) => LicenseService.CurrentProductId = "DataAnalysis";

            window.Show();
            return window;
        }
    }
}

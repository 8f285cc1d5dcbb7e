/*
 * Registers the reporting module's services and view model in a dependency-injection container,
 * and opens the reporting window from a provider built from it. Register must run on the
 * collection before the provider is built, since OpenWindow resolves everything through that
 * provider. Services are singletons shared app-wide, while the view model is transient. OpenWindow
 * sets the static licensing product id before resolving anything.
 */
using System;
using DataAcquisition.Helpers;
using DataReporting.Services;
using DataReporting.ViewModels;
using DataReporting.Views;
using Microsoft.Extensions.DependencyInjection;

namespace DataReporting.Infrastructure
{
    /// <summary>
    /// Registers all DataReporting services and viewmodels in the service container.
    /// </summary>
    public static class DataReportingModule
    {
        public static void Register(IServiceCollection services)
        {
            if (services == null) throw new ArgumentNullException(nameof(services));

            DebugHelper.Log(DebugLevel.Debug, nameof(DataReportingModule),
                "Registering DataReporting services...");

            services.AddSingleton<IReportStorageService, ReportStorageService>();
            services.AddSingleton<ITemplateService, TemplateService>();
            // Built through a factory, so the settings and project storage services are looked up
            // only on first resolve; registering them further down is fine. The `as` casts pass
            // null to the constructor if either is not registered.
            services.AddSingleton<IExportService>(sp => new ReportPrintService(
                sp.GetService(typeof(IDataReportingSettingsService)) as IDataReportingSettingsService,
                sp.GetService(typeof(IProjectStorageService)) as IProjectStorageService));
            services.AddSingleton<IDocxExportService, DocxExportService>();
            services.AddSingleton<IDataReportingSettingsService, DataReportingSettingsService>();
            services.AddSingleton<IProjectStorageService, ProjectStorageService>();
            // The concrete type is registered so the forwarding registration below returns this
            // same single instance.
            services.AddSingleton<SendToReportService>();

            // Register as ISendToReportService so DAQ can resolve it without referencing DataReporting directly.
            services.AddSingleton<DataAcquisition.Services.ISendToReportService>(
                sp => sp.GetRequiredService<SendToReportService>());

            // Transient, so each resolve builds a new view model while sharing the singleton
            // services. The license service may be null.
            services.AddTransient<DataReportingViewModel>(sp =>
            {
                return new DataReportingViewModel(
                    sp.GetRequiredService<IReportStorageService>(),
                    sp.GetRequiredService<ITemplateService>(),
                    sp.GetService(typeof(DataAcquisition.Services.Licensing.ILicenseService))
                        as DataAcquisition.Services.Licensing.ILicenseService,
                    sp.GetService(typeof(IExportService)) as IExportService,
                    sp.GetRequiredService<SendToReportService>(),
                    sp.GetService(typeof(IDocxExportService)) as IDocxExportService,
                    sp.GetRequiredService<IDataReportingSettingsService>(),
                    sp.GetRequiredService<IProjectStorageService>());
            });

            DebugHelper.Log(DebugLevel.Debug, nameof(DataReportingModule),
                "DataReporting services registered.");
        }

        /// <summary>
        /// Creates and shows the DataReporting window (embeds license footer).
        /// </summary>
        public static DataReportingWindow OpenWindow(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null) throw new ArgumentNullException(nameof(serviceProvider));

            // Set before resolving so the license service and the view model already see this
            // module as current.
            DataAcquisition.Services.Licensing.LicenseService.CurrentProductId = "DataReporting";

            var vm = serviceProvider.GetRequiredService<DataReportingViewModel>();
            var licenseSvc = serviceProvider.GetService(typeof(DataAcquisition.Services.Licensing.ILicenseService))
                             as DataAcquisition.Services.Licensing.ILicenseService;
            // Proactive server check when opening the app
            licenseSvc?.CheckInWithServerInBackground();
            // The license service may be null here; the null-conditional call above already skips
            // the server check in that case.
            var win = new DataReportingWindow(vm, null, licenseSvc);
            // Set again whenever the window is activated, so licence actions act for this module.
            win.Activated += (s, e) => DataAcquisition.Services.Licensing.LicenseService.CurrentProductId = "DataReporting";
            // Show is non-modal and returns at once, so the caller gets a window that is still
            // open.
            win.Show();
            return win;
        }
    }
}

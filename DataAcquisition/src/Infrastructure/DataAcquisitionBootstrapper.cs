/*
 * Start-up and shut-down of the shell, each meant to run once: StartAsync fills Services, which
 * stays null before it and after OnExit, and every later step of start-up relies on that provider.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using DataAcquisition.Helpers;
using DataAcquisition.Services.Caching;
using DataAcquisition.Services.Licensing;
using DataAcquisition.Services.Themes;
using DataAcquisition.Views;
using Microsoft.Extensions.DependencyInjection;

namespace DataAcquisition.Infrastructure
{
    /// <summary>
    /// Builds the services, starts file logging, applies the saved theme and shows the application selection.
    /// </summary>
    public static class DataAcquisitionBootstrapper
    {
        public static IServiceProvider? Services { get; private set; }

        public static Task StartAsync(DataAcquisitionModule module)
        {
            var services = new ServiceCollection();
            services.AddSingleton<ILicenseService, LicenseService>();
            services.AddSingleton<IUnifiedCacheService, UnifiedCacheService>();
            // The module's registrations run after the two built-in ones, so a module that
            // registers one of those interfaces again replaces it for GetRequiredService.
            module.AdditionalServicesRegistration?.Invoke(services);
            Services = services.BuildServiceProvider();

            DebugHelper.InitializeFileLogging();
            // The theme dictionaries must be merged before any module XAML with StaticResource loads.
            ThemeManager.Instance.ApplyTheme(Services.GetRequiredService<IUnifiedCacheService>().GetAppSettings().Theme);

            // The window gets the provider to resolve its own services, and setting it as
            // MainWindow makes it the window WPF treats as the main one.
            var window = new AppSelectionWindow(Services);
            Application.Current.MainWindow = window;
            window.Show();
            // All the work above is synchronous, so the returned task is already complete.
            return Task.CompletedTask;
        }

        public static void OnExit()
        {
            (Services as IDisposable)?.Dispose();
            // Cleared after disposing, so later code cannot reach a disposed provider through this
            // property.
            Services = null;
            DebugHelper.ShutdownFileLogging();
        }
    }
}

using System;
using System.Windows;
using DataAcquisition.Infrastructure;
using DataAcquisition.Services.Navigation;
using DataAnalysis.Infrastructure;
using DataReporting.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using SciChart.Charting.Visuals;

namespace SolriVik.Shell;

/// <summary>
/// Interação lógica para App.xaml
/// </summary>
public partial class App : System.Windows.Application
{
    static App()
    {
        // Registra a chave de licença do SciChart antes de qualquer chart ser criado.
        SciChart.Charting.Visuals.SciChartSurface.SetRuntimeLicenseKey(
            "YOUR-SCICHART-LICENSE-KEY");
    }

    protected override async void OnStartup(StartupEventArgs e)
    {
        // Run SciChart engine initialization on a background thread BEFORE
        // the WPF window opens, so the engine start does not block the UI thread.
        _ = System.Threading.Tasks.Task.Run(() =>
        {
            // Errors are swallowed inside the task because nothing awaits or observes it; charts
            // may be created before it finishes.
            try
            {
                SciChart.Charting.VisualXcceleratorEngine.UseAutoShutdown = false;
                SciChart.Charting.VisualXcceleratorEngine.RestartEngine(null);
            }
            catch { /* não crítico */ }
        });

        // Pré-carrega cvitdms.dll (nativa NI) do diretório de saída ANTES de qualquer
        // P/Invoke de DataAcquisition. Carregando aqui com nome absoluto, o loader
        // registra cvitdms.dll no processo e os P/Invokes posteriores resolvem para este módulo.
        PreloadNativeTdms();

        base.OnStartup(e);

        var dataAcq = new DataAcquisitionModule
        {
            AdditionalServicesRegistration = services =>
            {
                // Registrar DataAnalysis Service antes de inicializar DataAcquisition
                DataAnalysisModule.Register(services);
                // Registrar DataReporting Service
                DataReportingModule.Register(services);
            }
        };

        // Factories are set before StartAsync so they are in place as soon as the acquisition
        // module is running.
        WindowManager.DataAnalysisWindowFactory = DataAnalysisModule.OpenWindow;
        WindowManager.DataReportingWindowFactory = DataReportingModule.OpenWindow;

        await DataAcquisitionBootstrapper.StartAsync(dataAcq);

        // Inicializa o canal "Send to Report" → SendToReportService singleton
        try
        {
            // Services is read only after StartAsync; if it is null, the null it yields also
            // clears WindowManager.SendToReportService.
            var sendToReport = DataAcquisitionBootstrapper.Services?
                .GetService(typeof(DataAcquisition.Services.ISendToReportService))
                as DataAcquisition.Services.ISendToReportService;
            WindowManager.SendToReportService = sendToReport;

            // Projetos vêm do AppSettings e projeto atual vem do cache.
            if (sendToReport is not null)
            {
                var cache = DataAcquisitionBootstrapper.Services?
                    .GetService(typeof(DataAcquisition.Services.Caching.IUnifiedCacheService))
                    as DataAcquisition.Services.Caching.IUnifiedCacheService;
                if (cache is not null)
                {
                    // The callbacks read AppSettings on every call, so they see later changes
                    // rather than a startup snapshot.
                    sendToReport.GetProjectsCallback = () =>
                    {
                        var names = cache.GetAppSettings()?.GetProjectNames();
                        // Missing settings give an empty list, never null.
                        if (names is null) return new System.Collections.Generic.List<DataAcquisition.Services.ReportProjectInfo>();
                        var list = new System.Collections.Generic.List<DataAcquisition.Services.ReportProjectInfo>(names.Count);
                        foreach (var name in names)
                            list.Add(new DataAcquisition.Services.ReportProjectInfo { Id = name, Name = name });
                        return list;
                    };
                    sendToReport.GetCurrentProjectCallback = () => cache.GetAppSettings()?.CurrentProjectName;
                }
            }
        }
        catch
        {
            // ISendToReportService é opcional — não impede startup
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Acquisition shuts down before base.OnExit raises the Exit event.
        DataAcquisitionBootstrapper.OnExit();
        base.OnExit(e);
    }

    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private static extern bool SetDllDirectory(string lpPathName);

    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private static extern IntPtr LoadLibrary(string lpFileName);

    /// <summary>
    /// Return values of both kernel32 calls are ignored, so a failed load never stops startup.
    /// </summary>
    private static void PreloadNativeTdms()
    {
        try
        {
            var appDir = AppDomain.CurrentDomain.BaseDirectory;
            // SetDllDirectory changes the DLL search path for the whole process, so later native
            // loads also look in the application directory.
            SetDllDirectory(appDir);
            var libPath = System.IO.Path.Combine(appDir, "cvitdms.dll");
            // When the file is absent nothing is preloaded and later P/Invokes fall back to the
            // normal search order.
            if (System.IO.File.Exists(libPath))
                LoadLibrary(libPath);
        }
        catch { /* não crítico — fallback para resolução via PATH */ }
    }
}

using System;
using System.Windows;

namespace DataAcquisition.Services.Navigation
{
    /// <summary>
    /// Where the shell hands the module windows' factories and the shared Send to Report channel.
    /// </summary>
    public static class WindowManager
    {
        public static Func<IServiceProvider, Window>? DataAnalysisWindowFactory { get; set; }
        public static Func<IServiceProvider, Window>? DataReportingWindowFactory { get; set; }
        public static ISendToReportService? SendToReportService { get; set; }
    }
}

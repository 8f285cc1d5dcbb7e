/*
 * Holds per-channel statistics rows for binding and exports them to CSV through the statistics
 * service. ComputeFor is the entry point: it stores the channels, fills Statistics with the
 * service's whole-file or range result, and sets StatusText. WholeFileCommand calls it again with
 * the stored channels and no bounds. CanExecute for both commands depends on that state, so
 * ComputeFor asks WPF to requery them after each run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DataAcquisition.ViewModels;
using DataAnalysis.Services;
using Microsoft.Win32;

namespace DataAnalysis.ViewModels
{
    /// <summary>
    /// Statistics rows of the loaded channels, over the whole file or a selected time range, with a
    /// CSV export.
    /// </summary>
    public class StatisticsViewModel : BaseViewModel
    {
        private readonly IStatisticsService _statisticsService;
        /// <summary>
        /// Last channels passed to ComputeFor; null until then or after a null call, which keeps
        /// WholeFileCommand disabled.
        /// </summary>
        private IEnumerable<TdmsChannelData>? _channels;
        private string _statusText = "Open a file to see its statistics.";

        public StatisticsViewModel(IStatisticsService statisticsService)
        {
            _statisticsService = statisticsService ?? throw new ArgumentNullException(nameof(statisticsService));
            WholeFileCommand = new RelayCommand(() => ComputeFor(_channels), () => _channels != null);
            ExportCsvCommand = new RelayCommand(ExecuteExportCsv, () => Statistics.Count > 0);
        }

        public ObservableCollection<ChannelStatistics> Statistics { get; } = new ObservableCollection<ChannelStatistics>();

        public string StatusText
        {
            get => _statusText;
            private set => SetProperty(ref _statusText, value);
        }

        /// <summary>Recomputes the rows over the whole file.</summary>
        public ICommand WholeFileCommand { get; }

        public ICommand ExportCsvCommand { get; }

        /// <summary>
        /// Computes one row per channel; with both range bounds given, only the samples inside the
        /// range count. The channels are kept for the whole-file command.
        /// </summary>
        public void ComputeFor(IEnumerable<TdmsChannelData>? channels, DateTime? rangeStart = null, DateTime? rangeEnd = null)
        {
            _channels = channels;
            // Cleared first, so a null channel set leaves the table empty and the status reads "No
            // statistics."
            Statistics.Clear();
            if (channels != null)
            {
                // A range is used only when both bounds are set; one bound alone falls back to the
                // whole file.
                List<ChannelStatistics> rows = rangeStart.HasValue && rangeEnd.HasValue
                    ? _statisticsService.ComputeAllChannelsForRange(channels, rangeStart.Value, rangeEnd.Value)
                    : _statisticsService.ComputeAllChannels(channels);
                foreach (ChannelStatistics row in rows)
                    Statistics.Add(row);
            }

            // For a range the status shows only the time of day, e.g. "Range 14:02:05.250 -
            // 14:02:07.000".
            if (Statistics.Count == 0)
                StatusText = "No statistics.";
            else if (rangeStart.HasValue && rangeEnd.HasValue)
                StatusText = $"Range {rangeStart.Value:HH:mm:ss.fff} - {rangeEnd.Value:HH:mm:ss.fff}";
            else
                StatusText = "Whole file";
            // CommandManager re-evaluates CanExecute only on its own triggers; this forces it so
            // both buttons follow the new channels and row count.
            CommandManager.InvalidateRequerySuggested();
        }

        private void ExecuteExportCsv()
        {
            var dlg = new SaveFileDialog
            {
                Title = "Export Statistics to CSV",
                Filter = "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*",
                DefaultExt = "csv",
                FileName = "statistics_" + DateTime.Now.ToString("yyyyMMdd_HHmmss")
            };
            // Cancelling the dialog leaves StatusText unchanged and writes nothing.
            if (dlg.ShowDialog() != true)
                return;

            try
            {
                _statisticsService.ExportToCsv(Statistics, dlg.FileName);
                StatusText = "Exported to: " + dlg.FileName;
            }
            catch (Exception ex)
            {
                // StatisticsService has logged the error.
                StatusText = "Export failed: " + ex.Message;
            }
        }
    }
}

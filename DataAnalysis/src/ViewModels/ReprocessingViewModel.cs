/*
 * Drives a reprocessing view where the user assigns tacho and vibration channels, picks which
 * quantities to compute, and exports a summary. SetChannels fills the channel list and preselects
 * channels by name. ComputeCommand snapshots the settings and channels, runs the service on a
 * thread-pool task, turns each returned virtual channel into a VirtualChannelSummary row, then
 * raises ComputationCompleted. ExportResultsCommand writes those rows to CSV. IsComputing blocks a
 * second run and gates late progress updates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using DataAcquisition.ViewModels;
using DataAnalysis.Services;
using Microsoft.Win32;

namespace DataAnalysis.ViewModels
{
    /// <summary>
    /// A single row in the reprocessing results table — plain POCO, no INPC needed.
    /// </summary>
    public class VirtualChannelSummary
    {
        public string ChannelName  { get; set; }
        public string Unit         { get; set; }
        /// <summary>
        /// Text of the form "min – max unit" with five significant digits, built in ExecuteCompute.
        /// </summary>
        public string Range        { get; set; }
        public int    SampleCount  { get; set; }
    }

    public class ReprocessingViewModel : BaseViewModel
    {
        // ── Fields ────────────────────────────────────────────────────────────
        private readonly IReprocessingService _service;
        /// <summary>
        /// After SetChannels, the first entry is the "(None)" sentinel, followed by the display
        /// names in file order.
        /// </summary>
        private List<string>                  _availableChannels = new  List<string>();
        private IList<TdmsChannelData>        _channelData       =
            new List<TdmsChannelData>();   // never null — override with SetChannels

        private string _selectedTachoChannel;
        private string _selectedVibrationXChannel;
        private string _selectedVibrationYChannel;
        private double _tachoThreshold              = 0.5;
        private int    _pulsesPerRevolution         = 1;
        private bool   _computeRpm                  = true;
        private bool   _computeRms                  = true;
        private bool   _computeBalanceAngle         = true;
        private bool   _computeDominantFrequency    = false;
        private bool   _isComputing;
        private double _progress;
        private string _statusText                  = "Assign channels and click Compute.";
        private bool   _hasResults;

        // ── Properties ────────────────────────────────────────────────────────

        /// <summary>All channel names available in the loaded file (plus "(None)").</summary>
        public List<string> AvailableChannels
        {
            get => _availableChannels;
            private set => SetProperty(ref _availableChannels, value);
        }

        public string SelectedTachoChannel
        {
            get => _selectedTachoChannel;
            set => SetProperty(ref _selectedTachoChannel, value);
        }

        public string SelectedVibrationXChannel
        {
            get => _selectedVibrationXChannel;
            set => SetProperty(ref _selectedVibrationXChannel, value);
        }

        public string SelectedVibrationYChannel
        {
            get => _selectedVibrationYChannel;
            set => SetProperty(ref _selectedVibrationYChannel, value);
        }

        public double TachoThreshold
        {
            get => _tachoThreshold;
            set => SetProperty(ref _tachoThreshold, value);
        }

        public int PulsesPerRevolution
        {
            get => _pulsesPerRevolution;
            // Values below 1 are stored as 1, so 0 or −3 become 1.
            set => SetProperty(ref _pulsesPerRevolution, Math.Max(1, value));
        }

        public bool ComputeRpm
        {
            get => _computeRpm;
            set => SetProperty(ref _computeRpm, value);
        }

        public bool ComputeRms
        {
            get => _computeRms;
            set => SetProperty(ref _computeRms, value);
        }

        public bool ComputeBalanceAngle
        {
            get => _computeBalanceAngle;
            set => SetProperty(ref _computeBalanceAngle, value);
        }

        public bool ComputeDominantFrequency
        {
            get => _computeDominantFrequency;
            set => SetProperty(ref _computeDominantFrequency, value);
        }

        public bool IsComputing
        {
            get => _isComputing;
            // Also read by CanExecuteCompute and by queued progress updates in OnProgress.
            private set => SetProperty(ref _isComputing, value);
        }

        /// <summary>0 → 1 progress reported by the service.</summary>
        public double Progress
        {
            get => _progress;
            private set => SetProperty(ref _progress, value);
        }

        public string StatusText
        {
            get => _statusText;
            private set => SetProperty(ref _statusText, value);
        }

        public bool HasResults
        {
            get => _hasResults;
            private set => SetProperty(ref _hasResults, value);
        }

        /// <summary>Result rows for the DataGrid in the view.</summary>
        public ObservableCollection<VirtualChannelSummary> Results { get; }
            = new ObservableCollection<VirtualChannelSummary>();

        // ── Commands ──────────────────────────────────────────────────────────
        public ICommand ComputeCommand       { get; }
        public ICommand ExportResultsCommand { get; }

        /// <summary>Raised when computation finishes with at least one virtual channel.</summary>
        public event EventHandler<IList<VirtualChannelResult>> ComputationCompleted;

        // ── Constructor ───────────────────────────────────────────────────────
        public ReprocessingViewModel(IReprocessingService service)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));

            // Both can-execute lambdas read the backing fields when evaluated, so command state
            // follows IsComputing and HasResults once it is re-queried.
            ComputeCommand = new RelayCommand(() => ExecuteCompute(), CanExecuteCompute);
            ExportResultsCommand = new RelayCommand(() => ExecuteExportResults(), () => _hasResults);
        }

        // ── SetChannels — called when a file is loaded ────────────────────────
        public void SetChannels(IEnumerable<TdmsChannelData> channels)
        {
            // The incoming sequence is copied, so later changes to the caller's collection do not
            // reach the next Compute.
            _channelData = channels != null
                ? new List<TdmsChannelData>(channels)
                : new List<TdmsChannelData>();

            // BuildConfig maps the "(None)" sentinel to null, meaning no channel is assigned.
            var names = new List<string> { "(None)" };
            string autoTacho = null;
            string autoVibX  = null;
            string autoVibY  = null;

            foreach (var ch in _channelData)
            {
                if (ch == null) continue;
                var display = ch.ChannelInfo?.DisplayName ?? string.Empty;
                // Null channels and channels without a display name are left out of both the list
                // and auto-detection.
                if (string.IsNullOrEmpty(display)) continue;

                names.Add(display);
                // Keywords are matched against the lower-case name, so "TACHO_1" and "tacho_1" are
                // treated alike.
                var lower = display.ToLowerInvariant();

                // The first tacho-like name wins. The tacho and vibration checks run
                // independently, so one channel can be picked for both roles.
                if (autoTacho == null && IsTachoName(lower)) autoTacho = display;
                // The first vibration-like name becomes X and the second becomes Y; later matches
                // are ignored. Example: Vib1, Vib2, Vib3 give X = Vib1 and Y = Vib2.
                if (autoVibX  == null && IsVibrationName(lower)) autoVibX = display;
                else if (autoVibX != null && autoVibY == null && IsVibrationName(lower)) autoVibY = display;
            }

            AvailableChannels = names;

            // A previous selection is kept when the new file still has a channel with that name;
            // missing, empty or "(None)" selections are replaced by auto-detection.
            if (string.IsNullOrEmpty(SelectedTachoChannel) || SelectedTachoChannel == "(None)"
                || !names.Contains(SelectedTachoChannel))
                SelectedTachoChannel = autoTacho ?? "(None)";

            if (string.IsNullOrEmpty(SelectedVibrationXChannel) || SelectedVibrationXChannel == "(None)"
                || !names.Contains(SelectedVibrationXChannel))
                SelectedVibrationXChannel = autoVibX ?? "(None)";

            if (string.IsNullOrEmpty(SelectedVibrationYChannel) || SelectedVibrationYChannel == "(None)"
                || !names.Contains(SelectedVibrationYChannel))
                SelectedVibrationYChannel = autoVibY ?? "(None)";
        }

        private bool CanExecuteCompute() => !_isComputing;

        private async void ExecuteCompute()
        {
            if (_isComputing) return;

            IsComputing = true;
            Progress    = 0;
            StatusText  = "Computing...";
            // Old rows are cleared before the run starts, so a failed run leaves the table empty
            // and export disabled.
            Results.Clear();
            HasResults  = false;

            // Config and channel list are captured before the task starts, so edits made during
            // the run do not affect it.
            var config = BuildConfig();
            var capturedChannelData = new List<TdmsChannelData>(_channelData);

            try
            {
                // The service runs on a thread-pool thread. Any exception it throws is rethrown by
                // await into the catch below.
                var computed = await System.Threading.Tasks.Task.Run(
                    () => _service.Compute(
                        capturedChannelData,
                        config,
                        OnProgress));

                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    foreach (var r in computed)
                    {
                        // Entries skipped here still count toward the status text and are still
                        // passed to ComputationCompleted.
                        if (r == null || r.Values == null || r.Values.Length == 0) continue;

                        // Min and max start from the first value, so a one-sample channel shows
                        // the same number on both sides of the range.
                        double min = r.Values[0], max = r.Values[0], sum = 0;
                        foreach (var v in r.Values)
                        {
                            if (v < min) min = v;
                            if (v > max) max = v;
                            sum += v;
                        }
                        var mean = sum / r.Values.Length;

                        Results.Add(new VirtualChannelSummary
                        {
                            ChannelName = r.ChannelName,
                            Unit        = r.Unit,
                            Range       = $"{min:G5} – {max:G5} {r.Unit}",
                            SampleCount = r.Values.Length
                        });
                    }

                    HasResults  = Results.Count > 0;
                    StatusText  = $"Done. {computed.Count} virtual channel(s) computed.";
                    Progress    = 1.0;

                    // The event receives the service's list as returned, on the dispatcher thread,
                    // after the rows are in place.
                    if (computed.Count > 0)
                        ComputationCompleted?.Invoke(this, computed);
                });
            }
            catch (Exception ex)
            {
                // Progress keeps its last reported value and Results stays empty.
                StatusText = "Error: " + ex.Message;
            }
            finally
            {
                IsComputing = false;
                // Raises WPF's RequerySuggested, so command sources listening to it re-read
                // CanExecute now that IsComputing is false.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Passed to the service as its progress callback, so it can be called from the worker
        /// thread.
        /// </summary>
        private void OnProgress(double value)
        {
            // BeginInvoke with Background priority keeps the worker thread from blocking on each
            // progress report. An update that lands after the run has ended is dropped, so it
            // cannot overwrite the final 1.0.
            Application.Current?.Dispatcher?.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new Action(() => { if (_isComputing) Progress = value; }));
        }

        private ReprocessingConfig BuildConfig()
        {
            // Each "(None)" selection becomes null, and SegmentSize is fixed at 1024 for every
            // run.
            return new ReprocessingConfig
            {
                TachoChannelName              = SelectedTachoChannel == "(None)" ? null : SelectedTachoChannel,
                VibrationXChannelName         = SelectedVibrationXChannel == "(None)" ? null : SelectedVibrationXChannel,
                VibrationYChannelName         = SelectedVibrationYChannel == "(None)" ? null : SelectedVibrationYChannel,
                TachoThreshold                = _tachoThreshold,
                PulsesPerRevolution           = _pulsesPerRevolution,
                SegmentSize                   = 1024,
                ComputeRpm                    = _computeRpm,
                ComputeRms                    = _computeRms,
                ComputeBalanceAngle           = _computeBalanceAngle,
                ComputeDominantFrequency      = _computeDominantFrequency
            };
        }

        // ── ExportResults ─────────────────────────────────────────────────────
        private void ExecuteExportResults()
        {
            try
            {
                var dlg = new SaveFileDialog
                {
                    Title      = "Export Reprocessing Results to CSV",
                    Filter     = "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*",
                    DefaultExt = "csv",
                    FileName   = "reprocessing_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"),
                    OverwritePrompt = true
                };

                // ShowDialog returns a nullable bool. Cancelling or closing the dialog ends the
                // export without changing the status text.
                if (dlg.ShowDialog() != true)
                    return;

                var sb = new StringBuilder();
                sb.AppendLine("Timestamp,ChannelName,Value,Unit");

                // Rows are written in table order. Each row's Timestamp is the time of export, not
                // a time from the data, and a null field is written as empty quotes.
                foreach (var r in Results)
                {
                    // Text fields are quoted, so a comma in a name or unit keeps the columns in
                    // place. The Value column holds the min–max range text, not a number.
                    sb.AppendFormat("{0},\"{1}\",\"{2}\",\"{3}\"",
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        r.ChannelName?.Replace("\"", "\"\""),
                        r.Range?.Replace("\"", "\"\""),
                        r.Unit?.Replace("\"", "\"\""));
                    sb.AppendLine();
                }

                // UTF8Encoding(true) writes a byte-order mark, so tools reading the file can
                // detect UTF-8 for characters such as the en dash in the range text.
                File.WriteAllText(dlg.FileName, sb.ToString(), new UTF8Encoding(true));

                StatusText = "Exported to: " + dlg.FileName;
            }
            catch (Exception ex)
            {
                // Dialog and write failures, such as a locked or read-only target, go to the
                // status line instead of propagating.
                StatusText = "Export failed: " + ex.Message;
            }
        }

        // ── Auto-detection helpers ────────────────────────────────────────────
        private static readonly string[] TachoKeywords   = { "tacho", "tach", "rpm", "keyphase", "ref", "trigger", "speed" };
        /// <summary>
        /// Both keyword lists are matched as substrings, so short entries such as "ref" or "acc"
        /// also hit longer names that merely contain them.
        /// </summary>
        private static readonly string[] VibKeywords     = { "vib", "acc", "accel", "vibration", "acceleration" };

        /// <summary>
        /// Returns true on the first keyword found. Ordinal comparison keeps the match independent
        /// of the current culture.
        /// </summary>
        private static bool IsTachoName(string lower)
        {
            foreach (var kw in TachoKeywords) if (lower.IndexOf(kw, StringComparison.Ordinal) >= 0) return true;
            return false;
        }

        private static bool IsVibrationName(string lower)
        {
            foreach (var kw in VibKeywords) if (lower.IndexOf(kw, StringComparison.Ordinal) >= 0) return true;
            return false;
        }
    }
}

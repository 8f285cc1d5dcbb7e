/*
 * Coordinates the Data Analysis window: opening a TDMS file, listing its channels, playback, and
 * the FFT, spectrogram and envelope computations. Opening reads the file info on a worker thread
 * and hands it to the shared data service. It then loads each non-timestamp channel through that
 * service and passes the resulting list to the data table, Campbell, order tracking, reprocessing,
 * trend and statistics view models. The playback position flows back from the data service's
 * PositionChanged event into PositionSeconds, while a user change of PositionSeconds seeks. The
 * three signal analyses share ComputeForSelectedAsync, and command availability reads licence
 * flags that require the Data Analysis feature itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using DataAcquisition.Helpers;
using DataAcquisition.Services.Licensing;
using DataAcquisition.ViewModels;
using DataAnalysis.Services;
using Microsoft.Win32;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries;
using SciChart.Charting.Visuals.RenderableSeries;

namespace DataAnalysis.ViewModels
{
    /// <summary>
    /// Main view model of the Data Analysis window: opens a TDMS file, lists its channels, drives
    /// playback and hands the loaded data to the view models of the analyses.
    /// </summary>
    public class DataAnalysisViewModel : BaseViewModel
    {
        /// <summary>Rows the data table asks for per chunk while the user scrolls.</summary>
        private const int TableChunkRows = 100_000;

        private readonly ITdmsLoaderService _loaderService;
        private readonly IAnalysisDataService _dataService;
        private readonly ILicenseService? _licenseService;
        /// <summary>
        /// These are created here rather than taken from the constructor; their methods run on
        /// thread-pool threads inside ComputeForSelectedAsync.
        /// </summary>
        private readonly IFftService _fftService = new FftService();
        private readonly ISpectrogramService _spectrogramService = new SpectrogramService();
        private readonly IEnvelopeService _envelopeService = new EnvelopeService();

        /// <summary>
        /// Null while no file is open and during loading, which disables the playback commands;
        /// LoadMoreRows compares this reference to notice that another file was opened.
        /// </summary>
        private TdmsFileInfo? _fileInfo;
        /// <summary>
        /// Holds the channels loaded for the current file; LoadFileAsync replaces the list instead
        /// of changing it, and OnPlotRequested reads it for range statistics.
        /// </summary>
        private List<TdmsChannelData> _channelData = new List<TdmsChannelData>();
        /// <summary>Time of the first sample; playback positions are offsets from it.</summary>
        private DateTime _fileStart;
        /// <summary>
        /// Used only as the open dialog's start folder, and only when that folder exists.
        /// </summary>
        private string _defaultFolder = string.Empty;
        private bool _autoPlayOnOpen;
        /// <summary>
        /// True while OnPositionChanged writes PositionSeconds, so that the setter does not seek
        /// back to the position the service just reported.
        /// </summary>
        private bool _updatingPosition;

        private string _fileName = string.Empty;
        private string _statusText = "Open a TDMS file to start.";
        private bool _isBusy;
        private bool _isComputing;
        private bool _isScrollLocked;
        private double _positionSeconds;
        private ChannelViewModel? _selectedChannel;
        private FftWindowType _selectedFftWindow = FftWindowType.Hann;
        /// <summary>
        /// Both defaults are entries of the option lists below.
        /// </summary>
        private int _spectrogramFftSize = 1024;
        private int _spectrogramHopSize = 256;
        private double _envelopeCenterHz = 1000;
        private double _envelopeBandwidthHz = 200;

        /// <summary>
        /// A null licence service is accepted; every licence check then answers false.
        /// </summary>
        public DataAnalysisViewModel(ITdmsLoaderService tdmsLoaderService, IAnalysisDataService analysisDataService, ILicenseService? licenseService)
        {
            _loaderService = tdmsLoaderService ?? throw new ArgumentNullException(nameof(tdmsLoaderService));
            _dataService = analysisDataService ?? throw new ArgumentNullException(nameof(analysisDataService));
            _licenseService = licenseService;

            // The chart and the orbit share the data service, which caches channel data loaded
            // through it.
            Chart = new AnalysisChartViewModel(_dataService);
            // The table pulls further rows by calling LoadMoreRows with the row offset it needs.
            DataTable = new DataTableViewModel { RequestMoreRows = LoadMoreRows };
            DataTable.PlotRequested += OnPlotRequested;
            Orbit = new OrbitViewModel(_dataService);
            Trend = new TrendViewModel();
            Campbell = new CampbellViewModel();
            OrderTracking = new OrderTrackingViewModel();
            Reprocessing = new ReprocessingViewModel(new ReprocessingService());
            Statistics = new StatisticsViewModel(new StatisticsService());

            // Disabled while IsBusy; its setter forces a requery, so the button updates at once.
            OpenFileCommand = new RelayCommand(ExecuteOpenFile, () => !IsBusy);
            // A parameter that is not a ChannelViewModel reaches CanAddChannel as null and
            // disables the command.
            AddChannelCommand = new RelayCommand<ChannelViewModel>(ExecuteAddChannel, CanAddChannel);
            // Clearing LineBrush undoes the colour ExecuteAddChannel gave the channel; the null
            // check keeps a missing parameter from throwing there.
            RemoveChannelCommand = new RelayCommand<ChannelViewModel>(ch => { Chart.RemoveChannel(ch); if (ch != null) ch.LineBrush = null!; });
            FitYCommand = new RelayCommand(() => Chart.FitY());
            // Playback needs an open file and the Timeline feature.
            PlayCommand = new RelayCommand(() => _dataService.Play(), () => _fileInfo != null && CanUseTimeline);
            PauseCommand = new RelayCommand(() => _dataService.Pause(), () => _fileInfo != null && CanUseTimeline);
            StopCommand = new RelayCommand(() => _dataService.Stop(), () => _fileInfo != null && CanUseTimeline);
            // All three computations share CanComputeFor, so one running computation blocks the
            // other two.
            ComputeFftCommand = new RelayCommand(ExecuteComputeFft, () => CanComputeFor(CanUseFft));
            ComputeSpectrogramCommand = new RelayCommand(ExecuteComputeSpectrogram, () => CanComputeFor(CanUseSpectrogram));
            ComputeEnvelopeCommand = new RelayCommand(ExecuteComputeEnvelope, () => CanComputeFor(CanUseEnvelope));

            _dataService.PositionChanged += OnPositionChanged;

            // Settings are read synchronously. ApplySettings goes through the PlaybackSpeed setter
            // so the data service takes the saved speed, and a missing language falls back to
            // en-US.
            DataAnalysisSettings settings = new DataAnalysisSettingsService().Load();
            ApplySettings(settings.DefaultPlaybackSpeed, settings.AutoPlayOnOpen, settings.DefaultTdmsFolder);
            DataAcquisition.Services.Localization.LocalizationService.Instance.SetLanguage(settings.Language ?? "en-US");
        }

        // ── Children ──────────────────────────────────────────────────────────

        public AnalysisChartViewModel Chart { get; }
        public DataTableViewModel DataTable { get; }
        public OrbitViewModel Orbit { get; }
        public TrendViewModel Trend { get; }
        public CampbellViewModel Campbell { get; }
        public OrderTrackingViewModel OrderTracking { get; }
        public ReprocessingViewModel Reprocessing { get; }
        public StatisticsViewModel Statistics { get; }

        // ── File and channels ─────────────────────────────────────────────────

        public ObservableCollection<ChannelViewModel> Channels { get; } = new ObservableCollection<ChannelViewModel>();

        /// <summary>The channel that FFT, spectrogram and envelope analyse.</summary>
        public ChannelViewModel? SelectedChannel
        {
            get => _selectedChannel;
            // No requery is forced here; the compute commands see the new channel on WPF's next
            // requery.
            set => SetProperty(ref _selectedChannel, value);
        }

        public string FileName
        {
            get => _fileName;
            private set => SetProperty(ref _fileName, value);
        }

        public string StatusText
        {
            get => _statusText;
            private set => SetProperty(ref _statusText, value);
        }

        /// <summary>True while a file is being opened and its channels loaded.</summary>
        public bool IsBusy
        {
            get => _isBusy;
            // Raising the requery only on a real change re-evaluates OpenFile and the compute
            // commands as soon as loading starts and ends.
            private set { if (SetProperty(ref _isBusy, value)) CommandManager.InvalidateRequerySuggested(); }
        }

        public ICommand OpenFileCommand { get; }
        /// <summary>Parameter: the ChannelViewModel to plot on the time chart.</summary>
        public ICommand AddChannelCommand { get; }
        public ICommand RemoveChannelCommand { get; }
        public ICommand FitYCommand { get; }

        /// <summary>Stops the time chart from following the playback.</summary>
        public bool IsScrollLocked
        {
            get => _isScrollLocked;
            // The chart is told only when the value actually changes.
            set { if (SetProperty(ref _isScrollLocked, value)) Chart.SetScrollLock(value); }
        }

        // ── Playback ──────────────────────────────────────────────────────────

        public ICommand PlayCommand { get; }
        public ICommand PauseCommand { get; }
        public ICommand StopCommand { get; }


        /// <summary>
        /// Read from the data service on each access; LoadFileAsync raises its change once a file
        /// is loaded.
        /// </summary>
        public double DurationSeconds => _dataService.TotalDuration.TotalSeconds;

        /// <summary>Playback position in seconds from the file start; setting it seeks.</summary>
        public double PositionSeconds
        {
            get => _positionSeconds;
            set
            {
                // Seeks only for a real change that did not come from OnPositionChanged. When the
                // service reports 12.5 s, the flag is set, the field becomes 12.5 and no Seek
                // follows.
                if (SetProperty(ref _positionSeconds, value) && !_updatingPosition)
                    _dataService.Seek(TimeSpan.FromSeconds(value));
            }
        }

        public List<double> SpeedOptions { get; } = new List<double> { 0.25, 0.5, 1.0, 2.0, 4.0, 8.0 };

        public double PlaybackSpeed
        {
            // There is no backing field, because the data service holds the speed; the setter
            // raises a change even when the value is the same.
            get => _dataService.PlaybackSpeed;
            set
            {
                _dataService.PlaybackSpeed = value;
                OnPropertyChanged();
            }
        }

        // ── FFT, spectrogram, envelope ────────────────────────────────────────

        public Array FftWindowTypes { get; } = Enum.GetValues(typeof(FftWindowType));

        public FftWindowType SelectedFftWindow
        {
            get => _selectedFftWindow;
            set => SetProperty(ref _selectedFftWindow, value);
        }

        public List<int> SpectrogramFftSizeOptions { get; } = new List<int> { 256, 512, 1024, 2048, 4096 };
        public List<int> SpectrogramHopSizeOptions { get; } = new List<int> { 64, 128, 256, 512, 1024 };

        public int SpectrogramFftSize
        {
            get => _spectrogramFftSize;
            set => SetProperty(ref _spectrogramFftSize, value);
        }

        public int SpectrogramHopSize
        {
            get => _spectrogramHopSize;
            set => SetProperty(ref _spectrogramHopSize, value);
        }

        public double EnvelopeCenterHz
        {
            get => _envelopeCenterHz;
            set => SetProperty(ref _envelopeCenterHz, value);
        }

        public double EnvelopeBandwidthHz
        {
            get => _envelopeBandwidthHz;
            set => SetProperty(ref _envelopeBandwidthHz, value);
        }

        public ObservableCollection<IRenderableSeries> FftSeries { get; } = new ObservableCollection<IRenderableSeries>();
        public ObservableCollection<IRenderableSeries> SpectrogramSeries { get; } = new ObservableCollection<IRenderableSeries>();
        /// <summary>Band-passed signal and its envelope over time (s).</summary>
        public ObservableCollection<IRenderableSeries> EnvelopeSeries { get; } = new ObservableCollection<IRenderableSeries>();
        /// <summary>Spectrum of the envelope.</summary>
        public ObservableCollection<IRenderableSeries> EnvelopeSpectrumSeries { get; } = new ObservableCollection<IRenderableSeries>();

        public ICommand ComputeFftCommand { get; }
        public ICommand ComputeSpectrogramCommand { get; }
        public ICommand ComputeEnvelopeCommand { get; }

        // ── Licence ───────────────────────────────────────────────────────────

        /// <summary>
        /// With no licence service the module is unlicensed, so every analysis stays disabled.
        /// </summary>
        public bool IsLicensed =>
            _licenseService?.IsFeatureEnabled(LicenseConstants.FEATURE_DATA_ANALYSIS) ?? false;

        /// <summary>
        /// Each flag is evaluated afresh on every read, so bindings and command predicates follow
        /// the licence only after RefreshLicenseState or a requery.
        /// </summary>
        public bool CanUseMultiChannel => IsFeatureEnabled(LicenseConstants.FEATURE_ANALYSIS_MULTICHANNEL);
        public bool CanUseTimeline => IsFeatureEnabled(LicenseConstants.FEATURE_ANALYSIS_TIMELINE);
        public bool CanUseSyncCursor => IsFeatureEnabled(LicenseConstants.FEATURE_ANALYSIS_SYNC_CURSOR);
        public bool CanUseStatistics => IsFeatureEnabled(LicenseConstants.FEATURE_ANALYSIS_STATISTICS);
        public bool CanUseOrbit => IsFeatureEnabled(LicenseConstants.FEATURE_ANALYSIS_ORBIT);
        public bool CanUseFft => IsFeatureEnabled(LicenseConstants.FEATURE_ANALYSIS_FFT);
        public bool CanUseTrend => IsFeatureEnabled(LicenseConstants.FEATURE_ANALYSIS_TREND);
        public bool CanUseSpectrogram => IsFeatureEnabled(LicenseConstants.FEATURE_ANALYSIS_SPECTROGRAM);
        public bool CanUseEnvelope => IsFeatureEnabled(LicenseConstants.FEATURE_ANALYSIS_ENVELOPE);
        public bool CanUseOrderTracking => IsFeatureEnabled(LicenseConstants.FEATURE_ANALYSIS_ORDER_TRACKING);
        public bool CanUseCampbell => IsFeatureEnabled(LicenseConstants.FEATURE_ANALYSIS_CAMPBELL);
        public bool CanUseDataTable => IsFeatureEnabled(LicenseConstants.FEATURE_ANALYSIS_DATA_TABLE);
        public bool CanUseReprocessing => IsFeatureEnabled(LicenseConstants.FEATURE_ANALYSIS_REPROCESSING);
        public bool CanExportCsv => IsFeatureEnabled(LicenseConstants.FEATURE_EXPORT_CSV);

        /// <summary>
        /// Re-announces the licence-dependent state; bindings and CanExecute predicates then read
        /// the licence service again.
        /// </summary>
        public void RefreshLicenseState()
        {
            // An empty property name tells WPF that every property of this object changed.
            OnPropertyChanged(string.Empty);
            // Commands re-run their CanExecute, which reads the Can* flags.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Takes the playback speed, auto-play and default folder of the settings into use.
        /// </summary>
        public void ApplySettings(double playbackSpeed, bool autoPlayOnOpen, string? defaultTdmsFolder)
        {
            // Goes through the setter so the speed reaches the data service and the binding is
            // notified.
            PlaybackSpeed = playbackSpeed;
            _autoPlayOnOpen = autoPlayOnOpen;
            // Null becomes empty, which Directory.Exists rejects, so the dialog then opens without
            // an initial folder set.
            _defaultFolder = defaultTdmsFolder ?? string.Empty;
        }

        /// <summary>
        /// A feature counts only when the licence also enables Data Analysis itself.
        /// </summary>
        private bool IsFeatureEnabled(string featureId) =>
            IsLicensed && _licenseService!.IsFeatureEnabled(featureId);

        // ── Opening a file ────────────────────────────────────────────────────

        private async void ExecuteOpenFile()
        {
            // This is an async void command handler; LoadFileAsync catches the exceptions of its
            // loading steps.
            var dlg = new OpenFileDialog
            {
                Title = "Open TDMS File",
                Filter = "TDMS Files (*.tdms)|*.tdms|All Files (*.*)|*.*"
            };
            if (Directory.Exists(_defaultFolder))
                dlg.InitialDirectory = _defaultFolder;
            // ShowDialog returns a nullable bool; only true, an accepted choice, loads the file.
            if (dlg.ShowDialog() == true)
                await LoadFileAsync(dlg.FileName);
        }

        /// <summary>
        /// Opens the file, lists its channels, loads their data off the UI thread and hands it to
        /// the analyses.
        /// </summary>
        public async Task LoadFileAsync(string path)
        {
            // Busy disables opening another file and the computations until the finally block.
            IsBusy = true;
            StatusText = "Opening " + Path.GetFileName(path) + "...";
            try
            {
                // Playback stops before anything is cleared, and every result of the previous file
                // is dropped before the new one is read.
                _dataService.Stop();
                Chart.ClearAll();
                DataTable.Clear();
                Channels.Clear();
                FftSeries.Clear();
                SpectrogramSeries.Clear();
                EnvelopeSeries.Clear();
                EnvelopeSpectrumSeries.Clear();
                _channelData = new List<TdmsChannelData>();
                // Null here makes a LoadMoreRows call still running for the previous file discard
                // its chunk.
                _fileInfo = null;

                // Reading the file info runs on a worker thread.
                TdmsFileInfo info = await Task.Run(() => _loaderService.LoadFile(path));
                // The data service runs its playback timer on the UI thread, so it is fed here.
                _dataService.LoadFile(info, _loaderService, new Progress<string>(s => StatusText = s));
                // Set only after the data service has taken the file, so a failure above leaves it
                // null.
                _fileInfo = info;
                FileName = info.FileName;
                // Timestamp channels are left out of Channels, and so out of everything loaded
                // below.
                foreach (TdmsChannelInfo ch in info.Channels)
                    if (!ch.IsTimestamp)
                        Channels.Add(new ChannelViewModel(ch));
                // Null when the file has no data channels, which keeps the compute commands
                // disabled.
                SelectedChannel = Channels.FirstOrDefault();
                Orbit.UpdateChannels(Channels);

                // Loaded one at a time through the data service, which caches them for the chart
                // and the orbit.
                var data = new List<TdmsChannelData>();
                foreach (ChannelViewModel ch in Channels)
                {
                    StatusText = "Loading " + ch.DisplayName + "...";
                    // The key built from the channel info is the data service's lookup key for
                    // this channel.
                    TdmsChannelData loaded = await _dataService.LoadChannelDataDirectAsync(TdmsReplayService.BuildChannelKey(ch.Info));
                    // Channels that return no data are skipped, so data.Count can be smaller than
                    // Channels.Count, as the final status shows.
                    if (loaded != null)
                        data.Add(loaded);
                }
                _channelData = data;

                // Finds the earliest first timestamp and the latest last timestamp over all
                // channels, ignoring channels without timestamps. Channel A from 10:00:00 to
                // 10:05:00 and channel B from 10:00:02 to 10:06:00 give 10:00:00 and 10:06:00.
                DateTime? first = null, last = null;
                foreach (TdmsChannelData d in data)
                {
                    if (d.Timestamps == null || d.Timestamps.Length == 0) continue;
                    if (first == null || d.Timestamps[0] < first) first = d.Timestamps[0];
                    if (last == null || d.Timestamps[d.Timestamps.Length - 1] > last) last = d.Timestamps[d.Timestamps.Length - 1];
                }
                // Playback offsets are added to this value. Without any timestamps it falls back
                // to the file's start time, then to DateTime.MinValue.
                _fileStart = first ?? info.StartTime ?? DateTime.MinValue;

                // Every analysis receives the same list, which is also _channelData.
                DataTable.LoadData(data);
                Campbell.SetChannels(data);
                OrderTracking.SetChannels(data);
                Reprocessing.SetChannels(data);
                Trend.ComputeFor(data);
                Statistics.ComputeFor(data);
                // The time chart zooms only when some channel had timestamps.
                if (first.HasValue && last.HasValue)
                    Chart.ZoomToRange(first.Value, last.Value);

                // The duration is known only now that the data service holds the file.
                OnPropertyChanged(nameof(DurationSeconds));
                StatusText = $"{info.FileName}: {Channels.Count} channel(s), {data.Count} loaded";

                // Auto-play from the settings still requires the Timeline feature.
                if (_autoPlayOnOpen && CanUseTimeline)
                    _dataService.Play();
            }
            catch (Exception ex)
            {
                // The error goes to the log with the path and to the status text; IsBusy is reset
                // below either way.
                DebugHelper.LogException(nameof(DataAnalysisViewModel), ex, "LoadFile: " + path);
                StatusText = "Could not open the file: " + ex.Message;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads the next chunk of every channel for the data table, starting at the given row.
        /// </summary>
        private async void LoadMoreRows(long offset)
        {
            // Captured before the await so the result can be matched to the file it was requested
            // for.
            TdmsFileInfo? file = _fileInfo;
            // Copied on the UI thread; the worker below reads only this list, not the bound
            // collection.
            List<TdmsChannelInfo> infos = Channels.Select(c => c.Info).ToList();
            try
            {
                // Each channel reads up to TableChunkRows rows from offset, so an offset of 200000
                // asks for rows 200000 to 299999. Channels returning null are dropped.
                List<TdmsChannelData> chunk = await Task.Run(() => infos
                    .Select(i => _loaderService.LoadChannelData(i, TableChunkRows, offset))
                    .Where(d => d != null)
                    .ToList());
                // A file opened meanwhile has reset the table; the chunk belongs to the old one.
                if (file != _fileInfo) return;
                DataTable.AppendChunk(chunk);
            }
            catch (Exception ex)
            {
                DebugHelper.LogException(nameof(DataAnalysisViewModel), ex, "LoadMoreRows");
                // Tells the table that the requested chunk will not arrive.
                DataTable.CancelLoading();
            }
        }

        private void OnPlotRequested(object? sender, PlotRequestedEventArgs e)
        {
            // The table's requested range zooms the time chart and recomputes statistics over that
            // span only.
            Chart.ZoomToRange(e.Start, e.End);
            Statistics.ComputeFor(_channelData, e.Start, e.End);
        }

        // ── Time chart ────────────────────────────────────────────────────────

        /// <summary>
        /// The first channel needs the Data Analysis licence, every further one also Multi-channel.
        /// </summary>
        private bool CanAddChannel(ChannelViewModel ch) =>
            ch != null && IsLicensed && (Chart.SciChartSeries.Count == 0 || CanUseMultiChannel);

        private void ExecuteAddChannel(ChannelViewModel ch)
        {
            // AddChannel returns null for a channel already on the chart, which keeps its colour.
            SolidColorBrush brush = Chart.AddChannel(ch);
            if (brush != null)
                ch.LineBrush = brush;
        }

        private void OnPositionChanged(object? sender, TimeSpan position)
        {
            _updatingPosition = true;
            PositionSeconds = position.TotalSeconds;
            _updatingPosition = false;
            // The cursor is placed at the absolute time: a file start of 10:00:00 and a position
            // of 12.5 s put it at 10:00:12.5.
            Chart.UpdatePlaybackCursor(_fileStart + position, _dataService.IsRunning);
        }

        // ── FFT, spectrogram, envelope ────────────────────────────────────────

        private bool CanComputeFor(bool featureEnabled) =>
            featureEnabled && SelectedChannel != null && !_isComputing && !IsBusy;

        /// <summary>
        /// Loads the selected channel (from the cache when it is there), runs the computation off the
        /// UI thread and returns its result, or the default when it fails.
        /// </summary>
        private async Task<(TdmsChannelData? Data, T Result)> ComputeForSelectedAsync<T>(string analysis, Func<TdmsChannelData, T> compute)
        {
            // Captured once so a selection change during the awaits does not switch channels
            // mid-computation.
            ChannelViewModel? ch = SelectedChannel;
            if (ch == null) return (null, default!);
            // Blocks all three compute commands until the finally block clears it.
            _isComputing = true;
            CommandManager.InvalidateRequerySuggested();
            StatusText = analysis + " of " + ch.DisplayName + "...";
            try
            {
                TdmsChannelData data = await _dataService.LoadChannelDataDirectAsync(TdmsReplayService.BuildChannelKey(ch.Info));
                if (data == null)
                {
                    StatusText = "No data for " + ch.DisplayName + ".";
                    return (null, default!);
                }
                // Only the computation runs on a worker thread; the status and result handling
                // continue on the calling context.
                T result = await Task.Run(() => compute(data));
                StatusText = analysis + " of " + ch.DisplayName;
                return (data, result);
            }
            catch (Exception ex)
            {
                DebugHelper.LogException(nameof(DataAnalysisViewModel), ex, analysis);
                StatusText = analysis + " failed: " + ex.Message;
                // A failure returns null data, which the callers read as nothing to show.
                return (null, default!);
            }
            finally
            {
                _isComputing = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private async void ExecuteComputeFft()
        {
            // Read before the await so the worker lambda uses a copy, not the view model property.
            FftWindowType window = SelectedFftWindow;
            var (data, result) = await ComputeForSelectedAsync("FFT", d => _fftService.ComputeFFT(d, null, null, window));
            // Null data means no data or a failure, already reported in the status text.
            if (data == null || result == null) return;

            var series = new XyDataSeries<double, double> { SeriesName = data.ChannelInfo?.DisplayName };
            // Suspending updates appends all points before the series reports a change.
            using (series.SuspendUpdates())
            {
                foreach (FftResult r in result)
                    series.Append(r.FrequencyHz, r.Amplitude);
            }
            // The new spectrum replaces the previous one.
            FftSeries.Clear();
            FftSeries.Add(Line(series, Color.FromRgb(0, 180, 255)));
        }

        private async void ExecuteComputeSpectrogram()
        {
            int fftSize = SpectrogramFftSize;
            int hopSize = SpectrogramHopSize;
            FftWindowType window = SelectedFftWindow;
            var (data, result) = await ComputeForSelectedAsync("Spectrogram", d => _spectrogramService.Compute(d, fftSize, hopSize, window));
            if (data == null || result == null) return;

            SpectrogramSeries.Clear();
            // Missing axes count as empty, and an empty result shows a message instead of a
            // heatmap.
            int nTimes = result.TimeAxis?.Length ?? 0;
            int nFreqs = result.FreqAxis?.Length ?? 0;
            if (nTimes == 0 || nFreqs == 0)
            {
                StatusText = "Spectrogram: not enough samples for an FFT size of " + fftSize + ".";
                return;
            }

            // The heatmap takes its values as [y, x], i.e. [frequency, time].
            var zValues = new double[nFreqs, nTimes];
            // Transposes [time, frequency] into [frequency, time]: the amplitude at time 3, bin 10
            // lands in zValues[10, 3].
            for (int t = 0; t < nTimes; t++)
                for (int f = 0; f < nFreqs; f++)
                    zValues[f, t] = result.Amplitudes[t, f];
            // This is the average time step over the whole axis: 5 times from 0.0 to 2.0 s give
            // 0.5, and a single time uses 1.
            double xStep = nTimes > 1 ? (result.TimeAxis![nTimes - 1] - result.TimeAxis[0]) / (nTimes - 1) : 1;
            // The frequency step comes from the first two bins only, so every row is placed at
            // that spacing: bins at 0 and 10 Hz give 10.
            double yStep = nFreqs > 1 ? result.FreqAxis![1] - result.FreqAxis[0] : 1;

            // The heatmap starts at the first time and the first frequency, and spaces its cells
            // by the steps above.
            SpectrogramSeries.Add(new FastUniformHeatmapRenderableSeries
            {
                DataSeries = new UniformHeatmapDataSeries<double, double, double>(
                    zValues, result.TimeAxis![0], xStep, result.FreqAxis![0], yStep)
                { SeriesName = "Spectrogram" },
                ColorMap = new HeatmapColorPalette
                {
                    GradientStops = new ObservableCollection<GradientStop>
                    {
                        new GradientStop(Colors.DarkBlue, 0.0),
                        new GradientStop(Colors.Cyan, 0.30),
                        new GradientStop(Colors.Green, 0.50),
                        new GradientStop(Colors.Yellow, 0.75),
                        new GradientStop(Colors.Red, 1.0)
                    }
                }
            });
        }

        private async void ExecuteComputeEnvelope()
        {
            // Centre and bandwidth are copied before the await, like the FFT window.
            double centerHz = EnvelopeCenterHz;
            double bandwidthHz = EnvelopeBandwidthHz;
            var (data, result) = await ComputeForSelectedAsync("Envelope", d => _envelopeService.Compute(d, centerHz, bandwidthHz));
            if (data == null || result == null) return;

            // Both charts are cleared before the three new lines are added.
            EnvelopeSeries.Clear();
            EnvelopeSpectrumSeries.Clear();
            EnvelopeSeries.Add(Line(Xy("Band-passed", result.TimeAxis, result.OriginalSignal), Color.FromRgb(150, 150, 150)));
            EnvelopeSeries.Add(Line(Xy("Envelope", result.TimeAxis, result.Envelope), Color.FromRgb(255, 87, 34)));
            EnvelopeSpectrumSeries.Add(Line(Xy("Envelope spectrum", result.DemodFreqAxis, result.DemodSpectrum), Color.FromRgb(0, 180, 255)));
        }

        private static XyDataSeries<double, double> Xy(string name, double[]? x, double[]? y)
        {
            // Null arrays give an empty series. Otherwise points are paired up to the shorter
            // array, so 5 x values and 3 y values give 3 points.
            var series = new XyDataSeries<double, double> { SeriesName = name };
            if (x != null && y != null)
            {
                using (series.SuspendUpdates())
                {
                    for (int i = 0; i < Math.Min(x.Length, y.Length); i++)
                        series.Append(x[i], y[i]);
                }
            }
            return series;
        }

        /// <summary>
        /// Shared line style for the FFT and envelope charts.
        /// </summary>
        private static FastLineRenderableSeries Line(XyDataSeries<double, double> series, Color color) =>
            new FastLineRenderableSeries
            {
                DataSeries = series,
                Stroke = color,
                StrokeThickness = 1,
                AntiAliasing = true
            };
    }
}

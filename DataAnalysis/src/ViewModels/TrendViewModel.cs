/*
 * Computes a windowed trend for each channel through ITrendService and shows each result as a line
 * series on a SciChart surface. ComputeFor stores the channels and an optional time range.
 * Changing SelectedMetric or WindowSizeSamples reruns ExecuteCompute on those stored inputs. Each
 * run rebuilds TrendSeries from scratch, with one colored series per channel that returned
 * results, and sets HasData and StatusText from that count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using DataAcquisition.ViewModels;
using DataAcquisition.Helpers;
using DataAnalysis.Services;

namespace DataAnalysis.ViewModels
{
    /// <summary>
    /// ViewModel for the Trend mode in DataAnalysis.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class TrendViewModel : BaseViewModel
    {
        /// <summary>
        /// Initial window length in samples, passed to ComputeTrend.
        /// </summary>
        private const int DefaultWindowSizeSamples = 1000;
        private readonly ITrendService _trendService;
        private bool _hasData;
        private string? _statusText;
        private TrendMetric _selectedMetric;

        /// <summary>
        /// Inputs of the last ComputeFor call, kept so that metric or window changes can recompute
        /// without the caller; the sequence is enumerated again on every recompute.
        /// </summary>
        private IEnumerable<TdmsChannelData>? _lastChannels;
        private DateTime? _lastRangeStart;
        private DateTime? _lastRangeEnd;

        /// <summary>
        /// Uses the concrete TrendService; the other constructor accepts any ITrendService and
        /// rejects null.
        /// </summary>
        public TrendViewModel() : this(new TrendService()) { }

        /// <summary>
        /// Every TrendMetric value, for a selection list.
        /// </summary>
        public Array Metrics { get; } = Enum.GetValues(typeof(TrendMetric));
        private int _windowSizeSamples = DefaultWindowSizeSamples;

        public TrendViewModel(ITrendService service)
        {
            _trendService = service ?? throw new ArgumentNullException(nameof(service));
            TrendSeries = new ObservableCollection<SciChart.Charting.Visuals.RenderableSeries.IRenderableSeries>();
            StatusText = "No trend data — load a file to compute trend.";
        }

        public ObservableCollection<SciChart.Charting.Visuals.RenderableSeries.IRenderableSeries> TrendSeries { get; }

        public bool HasData
        {
            get => _hasData;
            private set => SetProperty(ref _hasData, value);
        }

        public string? StatusText
        {
            get => _statusText;
            private set => SetProperty(ref _statusText, value);
        }

        public TrendMetric SelectedMetric
        {
            get => _selectedMetric;
            set
            {
                if (SetProperty(ref _selectedMetric, value))
                {
                    Recompute();
                }
            }
        }

        public int WindowSizeSamples
        {
            get => _windowSizeSamples;
            set
            {
                // Values below 1 become 1, so 0 or -5 give a 1-sample window. The clamp runs
                // before SetProperty, so setting 0 while the window is already 1 triggers no
                // recompute.
                if (value < 1) value = 1;
                if (SetProperty(ref _windowSizeSamples, value))
                {
                    Recompute();
                }
            }
        }

        public void ComputeFor(
            IEnumerable<TdmsChannelData>? channels,
            DateTime? rangeStart = null,
            DateTime? rangeEnd = null)
        {
            // A null argument is ignored; the previously stored inputs and series are left as they
            // are.
            if (channels == null) return;

            _lastChannels = channels;
            _lastRangeStart = rangeStart;
            _lastRangeEnd = rangeEnd;

            ExecuteCompute();
        }

        /// <summary>
        /// Does nothing until ComputeFor has supplied channels.
        /// </summary>
        private void Recompute()
        {
            if (_lastChannels == null) return;
            ExecuteCompute();
        }

        private void ExecuteCompute()
        {
            if (_lastChannels == null) return;

            // Existing series are cleared before computing, so an error or an empty result leaves
            // the chart empty.
            TrendSeries.Clear();
            int seriesCount = 0;
            int totalChannels = 0;
            StatusText = "Computing trend...";

            try
            {
                foreach (var channel in _lastChannels)
                {
                    if (channel == null) continue;

                    IList<TrendResult> results;
                    // A failure for one channel is logged and that channel is skipped; the other
                    // channels still get their series.
                    try
                    {
                        results = _trendService.ComputeTrend(
                            channel,
                            _selectedMetric,
                            _windowSizeSamples,
                            _lastRangeStart,
                            _lastRangeEnd);
                    }
                    catch (Exception ex)
                    {
                        DebugHelper.LogException("TrendViewModel", ex, $"ComputeTrend for {channel.ChannelInfo?.ChannelName}");
                        continue;
                    }

                    // Channels with no results get neither a series nor a color, so the colors
                    // stay consecutive among the plotted channels.
                    if (results == null || results.Count == 0) continue;

                    var ds = new XyDataSeries<DateTime, double>
                    {
                        SeriesName = BuildSeriesName(channel),
                        AcceptsUnsortedData = false
                    };

                    // AcceptsUnsortedData is false, so results must arrive in ascending Timestamp
                    // order; SuspendUpdates batches the appends into one update.
                    using (ds.SuspendUpdates())
                    {
                        for (int i = 0; i < results.Count; i++)
                        {
                            ds.Append(results[i].Timestamp, results[i].Value);
                        }
                    }

                    // Colors cycle through the eight entries, so the ninth plotted channel reuses
                    // the first color.
                    var color = SeriesColors[seriesCount % SeriesColors.Length];
                    seriesCount++;

                    var series = new FastLineRenderableSeries
                    {
                        DataSeries = ds,
                        Stroke = color,
                        StrokeThickness = 2,
                        AntiAliasing = true
                    };

                    TrendSeries.Add(series);
                    totalChannels++;
                }

                // HasData is true when at least one series was added; the status then reports the
                // metric and the window size used.
                HasData = totalChannels > 0;
                StatusText = HasData
                    ? $"Trend computed for {totalChannels} channel(s)  |  {_selectedMetric}  |  window = {_windowSizeSamples} spl"
                    : "No trend data — load a file to compute trend.";
            }
            catch (Exception ex)
            {
                // Reached for failures outside a single channel's ComputeTrend call, such as while
                // enumerating the stored channels.
                DebugHelper.LogException("TrendViewModel", ex, "ExecuteCompute");
                StatusText = $"Error computing trend: {ex.Message}";
                HasData = false;
            }
        }

        /// <summary>
        /// Returns "Group / Channel", just the channel name when GroupName is null or empty, or
        /// "Channel" when ChannelInfo is null.
        /// </summary>
        private static string BuildSeriesName(TdmsChannelData channel)
        {
            var info = channel.ChannelInfo;
            if (info == null) return "Channel";
            return string.IsNullOrEmpty(info.GroupName)
                ? info.ChannelName
                : $"{info.GroupName} / {info.ChannelName}";
        }

        private static readonly Color[] SeriesColors = new[]
        {
            Color.FromRgb(0,   180, 255),
            Color.FromRgb(255,  87,  34),
            Color.FromRgb(76,  175,  80),
            Color.FromRgb(255, 193,   7),
            Color.FromRgb(156,  39, 176),
            Color.FromRgb(233,  30,  99),
            Color.FromRgb(  0, 150, 136),
            Color.FromRgb( 96, 125, 139),
        };
    }
}

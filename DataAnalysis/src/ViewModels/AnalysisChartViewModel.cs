using DataAcquisition.ViewModels;
using DataAcquisition.Models;
using DataAnalysis.Services;
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using SciChart.Data.Numerics;
using DataAcquisition.Helpers;

namespace DataAnalysis.ViewModels
{
    /// <summary>
    /// SciChart 實作版圖表 ViewModel，供 MainViewModel 呼叫。
    /// </summary>
    public sealed class AnalysisChartViewModel : BaseViewModel, IDisposable
    {
        // ---- fallback capacity if file duration info is unavailable ----
        private const int FifoCapacityFallback = 600_000;

        private readonly IAnalysisDataService _dataService;
        private readonly System.Windows.Threading.Dispatcher _dispatcher;

        /// <summary>Tracks color assignment per analysis subscription.</summary>
        private static readonly Color[] SeriesColors =
        {
            Color.FromRgb(0,   180, 255),
            Color.FromRgb(255, 87,  34),
            Color.FromRgb(76,  175, 80),
            Color.FromRgb(255, 193, 7),
            Color.FromRgb(156, 39,  176),
            Color.FromRgb(233, 30,  99),
            Color.FromRgb(0,   150, 136),
            Color.FromRgb(96,  125, 139)
        };
        private int _nextColorIndex;

        // ---- bookkeeping per subscribed channel ----
        private class ChannelEntry
        {
            public ChannelViewModel Channel { get; set; }
            public XyDataSeries<DateTime, double> DataSeries { get; set; }
            public IRenderableSeries RenderableSeries { get; set; }
            public Color Color { get; set; }
        }

        private readonly Dictionary<string, ChannelEntry> _channelEntries =
            new Dictionary<string, ChannelEntry>(StringComparer.Ordinal);

        // ── SciChart series & annotations ────────────────────────────────
        public ObservableCollection<IRenderableSeries> SciChartSeries { get; }

        private readonly VerticalLineAnnotation _playbackCursor;
        public ObservableCollection<IAnnotation> Annotations { get; }

        // ── visible range (loaded files only, no live scrolling) ─────────
        private DateRange _xVisibleRange;
        public DateRange XVisibleRange
        {
            get => _xVisibleRange;
            set
            {
                // 防止空 DataSeries 或不合理時間範圍導致 IndexToXCoord 崩潰
                if (value != null && value.Max.Year < 2000) return;

                // The previous range is captured before SetProperty replaces it, because the old
                // span is needed for the zoom test.
                DateRange prev = _xVisibleRange;
                // Any non-null range that is set while suppression is off is read as a user
                // action. Even an unchanged span turns auto-follow off, because that case counts
                // as a pan.
                if (!SetProperty(ref _xVisibleRange, value) || value == null) return;
                // Ranges pushed by this class set the suppression flag first. Without that check,
                // every auto-scroll push would be taken as user input and would turn auto-follow
                // off.
                if (_suppressAutoScrollUpdate) return;

                // Span comparison tells zoom from pan: a change of more than 5% counts as a zoom.
                // Example: 10 s to 12 s is 20%, so it is a zoom; 10 s to 10.2 s is 2%, so it is a
                // pan.
                double newSpan = (value.Max - value.Min).TotalSeconds;
                double oldSpan = prev != null ? (prev.Max - prev.Min).TotalSeconds : 0;

                // 只有在顯示範圍大小有明顯變化（> 5%）才視為使用者縮放，
                // 以此來區分使用者縮放與平移，並自動切換自動跟隨狀態
                bool spanChanged = oldSpan > 0.001 &&
                    (Math.Abs(newSpan - oldSpan) / Math.Max(0.001, oldSpan)) > 0.05;

                // A first range after null has an old span of 0. It never counts as a zoom, so it
                // turns auto-follow off unless suppression is on.
                if (spanChanged)
                {
                    // 使用者改變了縮放 → 記錄目前的寬度並開啟自動跟隨
                    _userViewSpanSec = newSpan;
                    _isAutoScrollEnabled = true;
                }
                else
                {
                    // 純平移 → 關閉自動跟隨，等待使用者手動點擊 Fit Y
                    _isAutoScrollEnabled = false;
                }
            }
        }

        // ── X range limit (loaded data bounds) ─────────────────────────
        private DateRange _xVisibleRangeLimit;
        public DateRange XVisibleRangeLimit
        {
            get => _xVisibleRangeLimit;
            private set => SetProperty(ref _xVisibleRangeLimit, value);
        }

        public AnalysisChartViewModel(IAnalysisDataService dataService)
        {
            _dataService = dataService ?? throw new ArgumentNullException(nameof(dataService));
            _dispatcher = System.Windows.Application.Current?.Dispatcher
                          ?? System.Windows.Threading.Dispatcher.CurrentDispatcher;

            SciChartSeries = new ObservableCollection<IRenderableSeries>();

            _playbackCursor = new VerticalLineAnnotation
            {
                Stroke = new SolidColorBrush(Color.FromArgb(200, 255, 165, 0)),
                StrokeThickness = 1.5,
                IsEditable = false,
                ShowLabel = false,
                Visibility = System.Windows.Visibility.Collapsed
            };
            Annotations = new ObservableCollection<IAnnotation>();
            Annotations.Add(_playbackCursor);
        }

        // ---- public API ----

        /// <summary>設定播放游標位置（由 MainViewModel 的狀態轉發器呼叫）。</summary>
        public void UpdatePlaybackCursor(DateTime position, bool isPlaying)
        {
            _playbackCursor.X1 = position;
            _playbackCursor.Visibility = isPlaying
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;
        }

        /// <summary>縮放顯示到指定時間區段（檔案載入後引導用）。</summary>
        public void ZoomToRange(DateTime start, DateTime end)
        {
            // Empty or reversed ranges are ignored.
            if (start >= end) return;
            // add a small padding on left and right
            var span = TimeSpan.FromSeconds((end - start).TotalSeconds * 0.02);
            XVisibleRange = new DateRange(start - span, end + span);
            XVisibleRangeLimit = new DateRange(start - span, end + span);
        }

        /// <summary>回傳目前已載入資料的時間範圍（最早與最晚時間戳記）。</summary>
        public bool TryGetDataTimeRange(out DateTime earliest, out DateTime latest)
        {
            earliest = DateTime.MaxValue;
            latest = DateTime.MinValue;
            foreach (var entry in _channelEntries.Values)
            {
                var ds = entry.DataSeries;
                if (ds == null || ds.Count == 0) continue;
                var t0 = ds.XValues[0];
                var t1 = ds.XValues[ds.Count - 1];
                if (t0 < earliest) earliest = t0;
                if (t1 > latest) latest = t1;
            }
            // The result is false when no series has data, or when every series covers only one
            // instant.
            return earliest != DateTime.MaxValue && latest != DateTime.MinValue && latest > earliest;
        }

        /// <summary>設定 Scroll-Lock：鎖定後停止自動跟隨。</summary>
        public void SetScrollLock(bool locked) => _isScrollLocked = locked;

        /// <summary>設定使用者正在互動（拖放/縮放）時暫停推送。</summary>
        public void SetUserInteracting(bool interacting) => _isUserInteracting = interacting;

        /// <summary>
        /// 請求圖表引擎自動進行 Y 軸縮放。
        /// 由 MainViewModel 的 Fit Y 指令使用。
        /// </summary>
        public event EventHandler FitYRequested;

        public void FitY() => FitYRequested?.Invoke(this, EventArgs.Empty);

        // ---- dynamic channel management ----

        /// <summary>
        /// 新增一條頻道（AddSeries）並訂閱即時資料。
        /// 回傳指派的顏色（供清單 UI 使用）。
        /// </summary>
        public System.Windows.Media.SolidColorBrush AddChannel(ChannelViewModel channel)
        {
            if (channel == null) return null;

            string subId = BuildSubscriptionId(channel);
            // The same group and channel pair cannot be added twice. A duplicate returns null and
            // keeps no colour slot.
            if (_channelEntries.ContainsKey(subId)) return null;

            // Colours cycle through the 8 entries, so the ninth channel reuses the first colour.
            // Removing a channel does not free its colour; only ClearAll resets the index.
            var color = SeriesColors[_nextColorIndex % SeriesColors.Length];
            _nextColorIndex++;

            var brush = new System.Windows.Media.SolidColorBrush(color);

            // 已載入的頻道資料快照（用來決定 FIFO 容量及預填資料）
            var preloaded = _dataService.GetChannelData(TdmsReplayService.BuildChannelKey(channel.Info));
            // The FIFO capacity is the preloaded sample count plus 1000 spare slots. Example:
            // 50,000 loaded samples give a capacity of 51,000. With no loaded data the fallback of
            // 600,000 is used.
            int capacity = (preloaded != null && preloaded.LoadedSamples > 0)
                           ? preloaded.LoadedSamples + 1000
                           : FifoCapacityFallback;

            var dataSeries = new XyDataSeries<DateTime, double>
            {
                SeriesName = channel.DisplayName,
                AcceptsUnsortedData = true,
                FifoCapacity = capacity
            };

            var lineSeries = new FastLineRenderableSeries
            {
                DataSeries = dataSeries,
                Stroke = color,
                StrokeThickness = 2,
                AntiAliasing = true,
                ResamplingMode = ResamplingMode.MinMax
            };

            _channelEntries[subId] = new ChannelEntry
            {
                Channel = channel,
                DataSeries = dataSeries,
                RenderableSeries = lineSeries,
                Color = color
            };

            SciChartSeries.Add(lineSeries);

            // 先填入已載入的檔案資料（使用者在 +Tag 後立即可見）
            if (preloaded != null && preloaded.Values != null && preloaded.LoadedSamples > 0)
            {
                // The preload is appended inside a suspended update so the chart redraws once
                // rather than once per sample.
                using (dataSeries.SuspendUpdates())
                {
                    dataSeries.Append(preloaded.Timestamps, preloaded.Values);
                }
                // 將 XVisibleRange / Limit 設為已載入資料的真實時間範圍，
                // 且不視為使用者縮放
                if (preloaded.Timestamps != null && preloaded.Timestamps.Length > 1)
                {
                    var t0 = preloaded.Timestamps[0];
                    var t1 = preloaded.Timestamps[preloaded.Timestamps.Length - 1];
                    // The range is set under suppression so that moving to the loaded data range
                    // does not change the auto-follow state.
                    _suppressAutoScrollUpdate = true;
                    try
                    {
                        XVisibleRange = new DateRange(t0, t1);
                        XVisibleRangeLimit = new DateRange(t0, t1);
                    }
                    finally
                    {
                        _suppressAutoScrollUpdate = false;
                    }
                }
            }
            else
            {
                DebugHelper.Log(DebugLevel.Warning, "AnalysisChartViewModel", "No pre-loaded data for channel: " + channel.ChannelName);
            }

            // ---- 訂閱即時資料 ----
            var config = new SignalProcessingConfig
            {
                ChannelName = TdmsReplayService.BuildChannelKey(channel.Info),
                WindowSize = 2000
            };

            // The callback captures subId so that each batch reaches the matching entry.
            // OnSignalReceived may run off the UI thread.
            _dataService.Subscribe(subId, config, data => OnSignalReceived(subId, data));

            // 新增頻道後立即請求 Fit Y
            _dispatcher.BeginInvoke(new Action(FitY),
                System.Windows.Threading.DispatcherPriority.Loaded);

            return brush;
        }

        /// <summary>移除頻道（RemoveSeries）並停止訂閱。</summary>
        public void RemoveChannel(ChannelViewModel channel)
        {
            if (channel == null) return;
            string subId = BuildSubscriptionId(channel);
            if (!_channelEntries.TryGetValue(subId, out var entry)) return;

            // The subscription is ended before the series is removed, so later batches find no
            // entry and are ignored.
            _dataService.Unsubscribe(subId);
            SciChartSeries.Remove(entry.RenderableSeries);
            _channelEntries.Remove(subId);
        }

        /// <summary>清除全部頻道與訂閱。</summary>
        public void ClearAll()
        {
            foreach (var kv in _channelEntries)
                _dataService.Unsubscribe(kv.Key);
            _channelEntries.Clear();
            SciChartSeries.Clear();
            _nextColorIndex = 0;
            // Setting the range to null passes through the setter's null check without touching
            // auto-follow. Auto-follow is reset explicitly just below.
            XVisibleRange = null;
            XVisibleRangeLimit = null;
            _fileRangeStart = DateTime.MinValue;
            _fileRangeEnd = DateTime.MinValue;
            _userViewSpanSec = 0;
            _isAutoScrollEnabled = true;
        }

        // ── auto-scroll helpers ───────────────────────────────────────────

        /// <summary>在最新資料超出可視範圍時推送新的 XAxis 範圍。</summary>
        private void PushAutoScrollRange(DateTime windowStart, DateTime windowEnd)
        {
            // Windows whose end falls before the year 2000 are dropped, matching the year-2000
            // guard in the setter.
            if (windowEnd.Year < 2000) return;

            // User is actively dragging/zooming - do not interfere
            if (_isUserInteracting) return;

            double winSpanSec = (windowEnd - windowStart).TotalSeconds;
            // A zero or negative window span gives no usable width, so nothing is pushed.
            if (winSpanSec <= 0) return;

            // Use _userViewSpanSec only if known, otherwise fall back to
            // the incoming window span * 1.1.
            double viewWidthSec = _userViewSpanSec > 0.001 ? _userViewSpanSec : (winSpanSec * 1.1);

            // check if newest data is still within the viewport (with rightmost edge margin)
            if (_xVisibleRange != null)
            {
                double curSpan = (_xVisibleRange.Max - _xVisibleRange.Min).TotalSeconds;
                if (curSpan > 0)
                {
                    // Compute where the newest data point sits in the current viewport
                    // (relative position 0->1 where 1 = right edge)
                    double relPos = (windowEnd - _xVisibleRange.Min).TotalSeconds / curSpan;
                    // Data is left alone while the newest point sits between 0% and 94% of the
                    // viewport width. A point left of the viewport (relPos < 0) also causes a
                    // push, which pulls the view forward to the newest data.
                    if (relPos >= 0 && relPos <= 0.94)
                    {
                        // Newest data is within the visible range - no need to reposition.
                        return;
                    }
                    // else: Newest data has gone past the right edge - fall through
                    // and push a fresh correct range so X-axis keeps up.
                }
            }

            // Left edge: newest data slightly left of the right edge so it's visible
            // Right edge: small padding so user can see the latest point
            var left = windowEnd - TimeSpan.FromSeconds(viewWidthSec * 0.97);
            // The newest point sits at 97% of the view width, leaving 3% padding on the right.
            // Example: a 10 s view puts left 9.7 s before the newest point and right 0.3 s after
            // it.
            var right = windowEnd + TimeSpan.FromSeconds(viewWidthSec * 0.03);

            // The limit must span the full loaded file so the scroll bar can navigate freely.
            // Falls back to [left, right] if file range is not yet known.
            var limitMin = _fileRangeStart != DateTime.MinValue ? _fileRangeStart : left;
            var limitMax = _fileRangeEnd != DateTime.MinValue ? _fileRangeEnd : right;

            _suppressAutoScrollUpdate = true;
            try
            {
                XVisibleRange = new DateRange(left, right);
                XVisibleRangeLimit = new DateRange(limitMin, limitMax);
            }
            finally
            {
                _suppressAutoScrollUpdate = false;
            }
        }

        // ---- private helpers ----

        private void OnSignalReceived(string subId, SignalData signal)
        {
            if (signal == null || signal.Samples == null || signal.Samples.Length == 0) return;
            // Timestamps and samples must line up one-to-one, so mismatched batches are dropped
            // before the append.
            if (signal.Timestamps == null || signal.Timestamps.Length != signal.Samples.Length) return;

            // 2000 年以前的時間戳記視為無效資料，
            // 避免 X 軸計算觸發 IndexToXCoord 崩潰
            if (signal.Timestamps[0].Year < 2000) 
                return;

            // BeginInvoke instead of Invoke: avoids blocking Task.Run thread when UI queue is busy
            _dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (!_channelEntries.TryGetValue(subId, out var entry)) return;

                    int last = signal.Timestamps.Length - 1;

                    // only auto-scroll if the loaded file range is not yet established.
                    bool shouldAutoScroll = _fileRangeStart == DateTime.MinValue;

                    // Each batch replaces the series contents rather than appending to them, so
                    // the series only ever holds the latest window of samples.
                    using (entry.DataSeries.SuspendUpdates())
                    {
                        // Replace the series contents with the newly received window.
                        if (entry.DataSeries.Count > 0)
                            entry.DataSeries.Clear(false);
                        entry.DataSeries.Append(signal.Timestamps, signal.Samples);
                    }

                    // Track full file duration from the first received batch.
                    if (shouldAutoScroll)
                    {
                        _fileRangeStart = signal.Timestamps[0];
                        var fileDuration = _dataService.TotalDuration;
                        // The file end is the first timestamp plus the service's total duration.
                        // When the duration is zero or less, the end falls back to the last
                        // timestamp of this batch.
                        _fileRangeEnd = fileDuration.TotalSeconds > 0
                            ? _fileRangeStart + fileDuration
                            : signal.Timestamps[last];
                    }

                    // Auto-Scroll:
                    if (_isAutoScrollEnabled && !_isScrollLocked)
                    {
                        PushAutoScrollRange(signal.Timestamps[0], signal.Timestamps[last]);
                    }

                    // Fit Y requires actually populated data; keep it on first batch only.
                    if (shouldAutoScroll)
                    {
                        FitY();
                    }
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    DebugHelper.LogException("AnalysisChartViewModel", ex, "OnSignalReceived");
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// The group name is prefixed when present, so channels with the same name in different
        /// groups get distinct ids.
        /// </summary>
        private static string BuildSubscriptionId(ChannelViewModel ch) =>
            $"analysis_{(string.IsNullOrEmpty(ch.GroupName) ? ch.ChannelName : ch.GroupName + "/" + ch.ChannelName)}";

        // ============================================================
        // Plot settings
        // ============================================================

        /// <summary>是否自動跟隨資料推移的 X 軸（Auto-Follow Mode）。</summary>
        private bool _isAutoScrollEnabled = true;

        /// <summary>記住使用者手動縮放後的可視時間區段寬度（秒）。</summary>
        private double _userViewSpanSec;

        /// <summary>Scroll-Lock：啟用後不推送 XAxis 範圍。</summary>
        private bool _isScrollLocked;

        // ---- file range tracking (for slider limits during live playback) ----

        /// <summary>目前已載入檔案的完整時間範圍 (起始)。</summary>
        private DateTime _fileRangeStart = DateTime.MinValue;

        /// <summary>目前已載入檔案的完整時間範圍 (結束)。</summary>
        private DateTime _fileRangeEnd = DateTime.MinValue;

        /// <summary>防遞歸：推送 XAxis 範圍期間略過 setter 的副作用。</summary>
        private bool _suppressAutoScrollUpdate;

        private bool _isUserInteracting;
        private bool _isDisposed;

        public void Dispose()
        {
            // A second Dispose call does nothing.
            if (_isDisposed) return;
            _isDisposed = true;
            ClearAll();
        }
    }
}

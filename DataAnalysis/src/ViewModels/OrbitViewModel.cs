/*
 * Builds an X–Y orbit plot from two selected channels for a SciChart surface. Setting both
 * SelectedChannelX and SelectedChannelY, or running ComputeCommand, starts ExecuteComputeAsync.
 * That method fetches each channel's data from the analysis service cache or loads it from file,
 * pairs the samples with AlignChannels on a thread-pool thread, thins them toward MaxOrbitPoints,
 * and replaces OrbitSeries with a line plus start and current-position markers. The selections
 * captured when a compute starts are compared by reference after each await, so a newer selection
 * discards the older result. UpdateChannels rebuilds AvailableChannels and restores earlier
 * selections by ChannelName.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals.PointMarkers;
using DataAcquisition.ViewModels;
using DataAcquisition.Helpers;
using DataAnalysis.Services;

namespace DataAnalysis.ViewModels
{
    /// <summary>
    /// ViewModel for the Orbit mode in DataAnalysis.
    /// Manages X/Y channel selection and orbit rendering via SciChart.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class OrbitViewModel : BaseViewModel
    {
        /// <summary>
        /// Null when built with the parameterless constructor; CanCompute then stays false, and
        /// ExecuteComputeAsync only reports that the service is missing.
        /// </summary>
        private readonly IAnalysisDataService? _dataService;
        private ChannelViewModel? _selectedChannelX;
        private ChannelViewModel? _selectedChannelY;
        private bool _hasData;
        private bool _isComputing;
        private string? _statusText;
        /// <summary>
        /// Target for the number of plotted orbit points. The decimation step uses integer
        /// division, so the kept count can land somewhat above this value (see the example in
        /// ExecuteComputeAsync).
        /// </summary>
        private const int MaxOrbitPoints = 20000;

        public ObservableCollection<ChannelViewModel> AvailableChannels { get; } = new();
        /// <summary>
        /// Replaced as a whole by each successful compute, in this order: the orbit line, the start
        /// marker, then the end marker.
        /// </summary>
        public ObservableCollection<SciChart.Charting.Visuals.RenderableSeries.IRenderableSeries> OrbitSeries { get; } = new();

        public ChannelViewModel? SelectedChannelX
        {
            get => _selectedChannelX;
            set
            {
                // A compute is attempted only when SetProperty reports a change.
                if (SetProperty(ref _selectedChannelX, value))
                {
                    TryAutoCompute();
                }
            }
        }

        public ChannelViewModel? SelectedChannelY
        {
            get => _selectedChannelY;
            set
            {
                if (SetProperty(ref _selectedChannelY, value))
                {
                    TryAutoCompute();
                }
            }
        }

        public bool HasData
        {
            get => _hasData;
            private set => SetProperty(ref _hasData, value);
        }

        public bool IsComputing
        {
            get => _isComputing;
            private set
            {
                if (SetProperty(ref _isComputing, value))
                {
                    // IsNotComputing is derived from the same field, so its change notification is
                    // raised here together with IsComputing.
                    OnPropertyChanged(nameof(IsNotComputing));
                }
            }
        }

        public bool IsNotComputing => !_isComputing;

        public string? StatusText
        {
            get => _statusText;
            private set => SetProperty(ref _statusText, value);
        }

        public ICommand ComputeCommand { get; }

        public OrbitViewModel()
        {
            // CanCompute is the command's enable check; it depends on the service, both selections
            // and the busy flag.
            ComputeCommand = new RelayCommand(ExecuteComputeAsync, CanCompute);
            StatusText = "Select X and Y channels, then click Compute.";
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the command and the initial status are set
        /// before the service is stored.
        /// </summary>
        public OrbitViewModel(IAnalysisDataService dataService) : this()
        {
            _dataService = dataService;
        }

        /// <summary>
        /// Call when the available channel list changes; passing null clears the list, both
        /// selections and the plotted orbit.
        /// </summary>
        public void UpdateChannels(IEnumerable<ChannelViewModel>? channels)
        {
            // Remember selections before clearing (collection changes reset SelectedItem)
            string? prevXName = _selectedChannelX?.ChannelName;
            string? prevYName = _selectedChannelY?.ChannelName;

            AvailableChannels.Clear();

            // Reset fields directly — the ComboBoxes are mid-change (algorithm
            // selection ended, channels list being rebuilt) and re-assigning
            // SelectedItem commits that stale SelectedIndex permanently.
            _selectedChannelX = null;
            _selectedChannelY = null;
            OnPropertyChanged(nameof(SelectedChannelX));
            OnPropertyChanged(nameof(SelectedChannelY));

            if (channels == null)
            {
                HasData = false;
                OrbitSeries.Clear();
                StatusText = "Select X and Y channels, then click Compute.";
                return;
            }

            foreach (var ch in channels)
                AvailableChannels.Add(ch);

            // After repopulation, try to restore previous selections
            if (prevXName != null)
                SelectedChannelX = AvailableChannels.FirstOrDefault(c => c.ChannelName == prevXName);
            // Y is restored after X. When X was set, Y was still null, so only this assignment can
            // start a compute. A name that is absent from the new list leaves that selection null.
            if (prevYName != null)
                SelectedChannelY = AvailableChannels.FirstOrDefault(c => c.ChannelName == prevYName);

            // An orbit of channels that are no longer both selected is not left on screen.
            if (_selectedChannelX == null || _selectedChannelY == null)
            {
                HasData = false;
                OrbitSeries.Clear();
                StatusText = "Select X and Y channels, then click Compute.";
            }
        }

        /// <summary>
        /// Serves both as ComputeCommand's enable check and as the gate for automatic computes; the
        /// _isComputing term keeps TryAutoCompute from starting a second compute while one is
        /// running.
        /// </summary>
        private bool CanCompute()
        {
            return _dataService != null && _selectedChannelX != null && _selectedChannelY != null && !_isComputing;
        }

        private void TryAutoCompute()
        {
            // Runs a compute as soon as both channels are set; changing one while a compute runs
            // is skipped here because CanCompute is false, and the running compute then discards
            // its result and starts one for the new selection when it ends.
            if (CanCompute())
                ExecuteComputeAsync();
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; every exception inside the try is
        /// caught and shown in StatusText. Every return after IsComputing is set still passes
        /// through the finally block.
        /// </summary>
        private async void ExecuteComputeAsync()
        {
            if (_dataService == null)
            {
                StatusText = "Data service not available.";
                return;
            }

            if (_selectedChannelX == null || _selectedChannelY == null)
            {
                StatusText = "Please select both X and Y channels.";
                return;
            }

            // These captured references identify this compute; each comparison against the current
            // fields below detects a newer selection.
            var chX = _selectedChannelX;
            var chY = _selectedChannelY;
            IsComputing = true;
            StatusText = $"Computing orbit ({chX.DisplayName} vs {chY.DisplayName})...";

            try
            {
                TdmsChannelData? dataX = null;
                TdmsChannelData? dataY = null;

                // First try the pre-loaded cache (waits up to 3s for background load)
                int waited = 0;
                // Polls the cache every 100 ms, at most 30 times, until both channels have
                // non-empty Values. The counter adds the requested delay rather than measured
                // time, so the real wait can be longer.
                while (waited < 3000)
                {
                    dataX = _dataService.GetChannelData(TdmsReplayService.BuildChannelKey(chX.Info));
                    dataY = _dataService.GetChannelData(TdmsReplayService.BuildChannelKey(chY.Info));
                    if (dataX != null && dataX.Values != null && dataX.Values.Length > 0 &&
                        dataY != null && dataY.Values != null && dataY.Values.Length > 0)
                        break;
                    await Task.Delay(100);
                    waited += 100;
                    // Abort if user switched channels
                    if (_selectedChannelX != chX || _selectedChannelY != chY)
                        return;
                }

                // If not in cache, load directly via the service
                if (dataX == null || dataX.Values == null || dataX.Values.Length == 0)
                {
                    // Reached when X was still missing from the cache after the polling loop; the
                    // status names the channel being read.
                    StatusText = $"Loading '{chX.DisplayName}' from file...";
                    dataX = await _dataService.LoadChannelDataDirectAsync(TdmsReplayService.BuildChannelKey(chX.Info));
                }
                if (dataY == null || dataY.Values == null || dataY.Values.Length == 0)
                {
                    StatusText = $"Loading '{chY.DisplayName}' from file...";
                    dataY = await _dataService.LoadChannelDataDirectAsync(TdmsReplayService.BuildChannelKey(chY.Info));
                }

                // Check if channels changed while loading
                if (_selectedChannelX != chX || _selectedChannelY != chY)
                    return;

                // A direct load that still yields no values ends the compute with HasData false;
                // the previously plotted series stay in OrbitSeries.
                if (dataX == null || dataX.Values == null || dataX.Values.Length == 0)
                {
                    StatusText = $"Channel '{chX.DisplayName}' not found in file.";
                    HasData = false;
                    return;
                }
                if (dataY == null || dataY.Values == null || dataY.Values.Length == 0)
                {
                    StatusText = $"Channel '{chY.DisplayName}' not found in file.";
                    HasData = false;
                    return;
                }

                // Align data: pair by timestamp on a thread-pool thread.
                double[]? xValues = null;
                double[]? yValues = null;
                // The thread-pool lambda reads these non-nullable locals and writes xValues and
                // yValues through captured variables, which are read after the await.
                TdmsChannelData capturedDataX = dataX;
                TdmsChannelData capturedDataY = dataY;
                await Task.Run(() => AlignChannels(capturedDataX, capturedDataY, out xValues, out yValues));

                // Check if channels changed while aligning
                if (_selectedChannelX != chX || _selectedChannelY != chY)
                    return;

                // xValues is null when the two time ranges do not overlap, and fewer than two
                // pairs cannot form a line. Unlike the load failures above, this path clears the
                // old orbit.
                if (xValues == null || xValues.Length < 2)
                {
                    StatusText = "Not enough overlapping data points between the two channels.";
                    HasData = false;
                    OrbitSeries.Clear();
                    return;
                }

                // Decimate if too many points
                if (xValues.Length > MaxOrbitPoints)
                {
                    // Keeps every step-th sample. For example, 50,000 aligned points give step 2
                    // and outCount 25,000; 70,000 points give step 3 and outCount 23,333, taking
                    // indices 0, 3, …, 69,996.
                    int step = xValues.Length / MaxOrbitPoints;
                    int outCount = xValues.Length / step;
                    double[] decimatedX = new double[outCount];
                    double[] decimatedY = new double[outCount];
                    for (int i = 0; i < outCount; i++)
                    {
                        decimatedX[i] = xValues[i * step];
                        decimatedY[i] = yValues![i * step];
                    }
                    xValues = decimatedX;
                    yValues = decimatedY;
                }

                // Create orbit series (line + start/end markers)
                var orbitDs = new XyDataSeries<double, double>
                {
                    SeriesName = $"Orbit: {chX.ChannelName} vs {chY.ChannelName}",
                    AcceptsUnsortedData = true
                };
                // AcceptsUnsortedData is set because orbit X values move back and forth.
                // SuspendUpdates batches the bulk Append into one update.
                using (orbitDs.SuspendUpdates())
                    orbitDs.Append(xValues, yValues!);

                var orbitLine = new FastLineRenderableSeries
                {
                    DataSeries = orbitDs,
                    Stroke = System.Windows.Media.Color.FromRgb(0, 180, 255),
                    StrokeThickness = 1,
                    AntiAliasing = true
                };

                // Start marker (first point)
                var startDs = new XyDataSeries<double, double> { SeriesName = "Start", AcceptsUnsortedData = true };
                // xValues holds at least two entries here, so the first and last points are
                // distinct indices.
                startDs.Append(xValues[0], yValues![0]);
                var startMarker = new XyScatterRenderableSeries
                {
                    DataSeries = startDs,
                    PointMarker = new EllipsePointMarker
                    {
                        Width = 10,
                        Height = 10,
                        Fill = System.Windows.Media.Color.FromRgb(0, 200, 100),
                        Stroke = System.Windows.Media.Color.FromRgb(255, 255, 255),
                        StrokeThickness = 1
                    }
                };

                // End marker (last point — current position)
                var endDs = new XyDataSeries<double, double> { SeriesName = "Current Position", AcceptsUnsortedData = true };
                endDs.Append(xValues[xValues.Length - 1], yValues[yValues.Length - 1]);
                var endMarker = new XyScatterRenderableSeries
                {
                    DataSeries = endDs,
                    PointMarker = new EllipsePointMarker
                    {
                        Width = 10,
                        Height = 10,
                        Fill = System.Windows.Media.Color.FromRgb(255, 193, 7),
                        Stroke = System.Windows.Media.Color.FromRgb(255, 255, 255),
                        StrokeThickness = 1
                    }
                };

                // The old series are removed only now, after the new ones are fully built, so an
                // exception or an abandoned compute leaves the previous orbit on screen.
                OrbitSeries.Clear();
                OrbitSeries.Add(orbitLine);
                OrbitSeries.Add(startMarker);
                OrbitSeries.Add(endMarker);

                HasData = true;
                StatusText = $"Orbit computed: {xValues.Length} points  |  X: {chX.DisplayName}  |  Y: {chY.DisplayName}";
            }
            catch (Exception ex)
            {
                DebugHelper.LogException("OrbitViewModel", ex, "ExecuteComputeAsync");
                StatusText = $"Error computing orbit: {ex.Message}";
                HasData = false;
            }
            finally
            {
                // Runs on every exit path, including the early returns after a selection change.
                // IsComputing is cleared first so CanCompute can pass, and the selection that was
                // skipped while busy then starts its own compute.
                IsComputing = false;
                // A selection made while this compute ran was skipped as busy; compute it now.
                if (_selectedChannelX != chX || _selectedChannelY != chY)
                    TryAutoCompute();
            }
        }

        /// <summary>
        /// Aligns two channels and produces paired X[i], Y[i] values.
        /// Channels with matching sample rates (or without usable timestamps)
        /// are paired by index; otherwise each X sample inside the time-overlap
        /// window is paired with the Y sample nearest in time.
        /// </summary>
        private static void AlignChannels(TdmsChannelData dataX, TdmsChannelData dataY, out double[]? xValues, out double[]? yValues)
        {
            // Both Values arrays are non-empty here, because ExecuteComputeAsync checked them
            // before calling.
            var xArr = dataX.Values!;
            var yArr = dataY.Values!;

            // Rates count as equal when they differ by under 1% of X's rate. For example, 1000 and
            // 1005 Hz give 0.005 and pair by index, while 1000 and 1020 Hz give 0.02 and go on to
            // timestamp matching.
            bool sameRate = dataX.SampleRate > 0 && dataY.SampleRate > 0
                && Math.Abs(dataX.SampleRate - dataY.SampleRate) / dataX.SampleRate < 0.01;

            bool noTimestamps = !HasUsableTimestamps(dataX) || !HasUsableTimestamps(dataY);
            if (sameRate || noTimestamps)
            {
                // Index pairing truncates to the shorter channel; 5,000 X samples and 4,000 Y
                // samples give 4,000 pairs.
                int n = Math.Min(xArr.Length, yArr.Length);
                xValues = new double[n];
                yValues = new double[n];
                Array.Copy(xArr, xValues, n);
                Array.Copy(yArr, yValues, n);
                return;
            }

            var tsX = dataX.Timestamps!;
            var tsY = dataY.Timestamps!;

            // Treats timestamps as ascending and reads only the ends. The overlap runs from the
            // later start to the earlier end: X spanning 10–20 s and Y spanning 15–30 s overlap
            // from 15 to 20 s.
            var xStart = tsX[0];
            var xEnd = tsX[tsX.Length - 1];
            var yStart = tsY[0];
            var yEnd = tsY[tsY.Length - 1];
            var start = xStart > yStart ? xStart : yStart;
            var end = xEnd < yEnd ? xEnd : yEnd;

            // When the ranges do not overlap, null arrays are returned, and the caller reports too
            // few overlapping points.
            if (end <= start)
            {
                xValues = null;
                yValues = null;
                return;
            }

            var xs = new List<double>(xArr.Length);
            var ys = new List<double>(yArr.Length);
            // Because X timestamps ascend, each nearest Y index is at or after the previous one,
            // so each search resumes from yCursor instead of index 0.
            int yCursor = 0;

            for (int i = 0; i < tsX.Length; i++)
            {
                var t = tsX[i];
                // Samples before the window are skipped; the first sample past the end stops the
                // loop, since later samples are later still.
                if (t < start) continue;
                if (t > end) break;
                int j = FindNearest(tsY, t, yCursor);
                if (j < 0) continue;
                if (j > yCursor) yCursor = j;
                xs.Add(xArr[i]);
                ys.Add(yArr[j]);
            }

            xValues = xs.ToArray();
            yValues = ys.ToArray();
        }

        /// <summary>
        /// Requires at least two timestamps, with the last later than the first; if either channel
        /// fails this, AlignChannels pairs by index.
        /// </summary>
        private static bool HasUsableTimestamps(TdmsChannelData data)
        {
            if (data.Timestamps == null || data.Timestamps.Length < 2) return false;
            var first = data.Timestamps[0];
            var last = data.Timestamps[data.Timestamps.Length - 1];
            return last > first;
        }

        /// <summary>
        /// Binary search: returns the index in 'sorted' whose timestamp is
        /// nearest to 'target', searching only from 'startIndex' onward.
        /// Returns -1 if 'sorted' is empty.
        /// </summary>
        private static int FindNearest(DateTime[] sorted, DateTime target, int startIndex)
        {
            if (sorted == null || sorted.Length == 0) return -1;

            int lo = startIndex < 0 ? 0 : startIndex;
            int hi = sorted.Length - 1;
            // A startIndex past the end is clamped to the last index, which is then returned
            // unchanged.
            if (lo > hi) lo = hi;

            // Lower-bound search: it stops at the first index whose time is not before the target,
            // or at the last index. For example, with times 0, 10, 20 s, target 12 s and
            // startIndex 0, it stops at lo = 2.
            while (lo < hi)
            {
                int mid = lo + (hi - lo) / 2;
                if (sorted[mid] < target)
                    lo = mid + 1;
                else
                    hi = mid;
            }

            // lo may sit one past the nearest if sorted[lo] >= target
            if (lo > startIndex && lo > 0)
            {
                // The earlier neighbour is considered only when it is at or after startIndex, so
                // the result never moves before the cursor. In the example, the deltas are 2 s
                // against 8 s, so index 1 is returned.
                var prevDelta = Math.Abs((sorted[lo - 1] - target).Ticks);
                var curDelta = Math.Abs((sorted[lo] - target).Ticks);
                if (prevDelta < curDelta) return lo - 1;
            }
            return lo;
        }
    }
}

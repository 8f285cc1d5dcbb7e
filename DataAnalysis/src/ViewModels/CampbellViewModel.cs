/*
 * Drives a Campbell diagram view. SetChannels fills the channel lists from loaded TDMS data, keeps
 * a name-to-channel map, and pre-selects a vibration channel plus an RPM channel detected by
 * keyword. ComputeCommand runs ExecuteCompute, which resolves both selections through that map and
 * calls the injected ICampbellService synchronously. It then rebuilds CampbellSeries as a heatmap
 * followed by dashed order lines. ShowOrderLines toggles the series after index 0 in place without
 * recomputing, and Compute only gets past its first check once SetChannels has filled the map.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using DataAcquisition.Helpers;
using DataAcquisition.ViewModels;
using DataAnalysis.Services;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries;
using SciChart.Charting.Visuals.RenderableSeries;

namespace DataAnalysis.ViewModels
{
    /// <summary>
    /// Selections and parameters are bindable properties, while results live only in
    /// CampbellSeries, which every compute clears and rebuilds.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CampbellViewModel : BaseViewModel
    {
        /// <summary>
        /// Sentinel entry placed first in AvailableRpmChannels and compared ordinally. It is never
        /// put into the channel map, so choosing it makes Compute pass a null RPM channel.
        /// </summary>
        private const string NoneRpmOption = "(None — use time axis)";

        // Distinct colours for up to 6 order lines
        private static readonly Color[] OrderColors =
        {
            Colors.White,
            Colors.Yellow,
            Colors.Cyan,
            Colors.Magenta,
            Color.FromRgb(0xFF, 0xA5, 0x00), // Orange
            Color.FromRgb(0x32, 0xCD, 0x32)  // LimeGreen
        };

        /// <summary>
        /// Matched as substrings of a channel's lower-cased display name by IsRpmChannelName; for
        /// example "Motor Speed" becomes "motor speed", which contains "speed".
        /// </summary>
        private static readonly string[] RpmKeywords =
        {
            "rpm", "speed", "vitesse", "tacho", "rotation"
        };

        /// <summary>
        /// Assigned once in the constructor, which rejects null, so ExecuteCompute can call it
        /// without a check.
        /// </summary>
        private readonly ICampbellService _service;

        // Channel data lookup aligned with SelectedVibrationChannel strings.
        private Dictionary<string, TdmsChannelData> _channelDataMap =
            new Dictionary<string, TdmsChannelData>(StringComparer.OrdinalIgnoreCase);

        private bool _hasData;
        private string _statusText;
        private string _selectedVibrationChannel;
        private string _selectedRpmChannel;
        /// <summary>
        /// The initializer bypasses the setter's clamp, but 80 already lies inside the 1..100 range
        /// the setter enforces.
        /// </summary>
        private int _numWindows = 80;
        /// <summary>
        /// Unlike NumWindows and NumOrders, the FftSize setter stores any value as given.
        /// FftSizeOptions only lists what the combo box offers.
        /// </summary>
        private int _fftSize = 1024;
        private int _numOrders = 6;
        private bool _showOrderLines = true;

        // ------------------------------------------------------------------
        // Observable chart series (bound to SciChartSurface.RenderableSeries)
        // ------------------------------------------------------------------
        public ObservableCollection<IRenderableSeries> CampbellSeries { get; } =
            new ObservableCollection<IRenderableSeries>();

        // ------------------------------------------------------------------
        // Channel lists (populated when a file is loaded)
        // ------------------------------------------------------------------
        public List<string> AvailableChannels { get; private set; } = new List<string>();
        public List<string> AvailableRpmChannels { get; private set; } = new List<string>();

        // ------------------------------------------------------------------
        // Status / progress
        // ------------------------------------------------------------------
        public bool HasData
        {
            get => _hasData;
            private set => SetProperty(ref _hasData, value);
        }

        public string StatusText
        {
            get => _statusText;
            private set => SetProperty(ref _statusText, value);
        }

        // ------------------------------------------------------------------
        // Selections & parameters
        // ------------------------------------------------------------------
        public string SelectedVibrationChannel
        {
            get => _selectedVibrationChannel;
            set => SetProperty(ref _selectedVibrationChannel, value);
        }

        public string SelectedRpmChannel
        {
            get => _selectedRpmChannel;
            set => SetProperty(ref _selectedRpmChannel, value);
        }

        public int NumWindows
        {
            get => _numWindows;
            // Clamped to 1..100 before storing, so setting 0 stores 1 and setting 250 stores 100.
            set => SetProperty(ref _numWindows, Math.Max(1, Math.Min(value, 100)));
        }

        public int FftSize
        {
            get => _fftSize;
            set => SetProperty(ref _fftSize, value);
        }

        /// <summary>Available FFT size options for the UI combo box.</summary>
        public List<int> FftSizeOptions { get; } = new List<int> { 512, 1024, 2048 };

        public int NumOrders
        {
            get => _numOrders;
            // Only a lower bound of 1 applies here; BuildOrderLineSeries further limits the drawn
            // lines to the rows the result actually holds.
            set => SetProperty(ref _numOrders, Math.Max(1, value));
        }

        public bool ShowOrderLines
        {
            get => _showOrderLines;
            set
            {
                // Existing order-line series are updated only when SetProperty reports a change.
                // Series built later read _showOrderLines directly in BuildOrderLineSeries.
                if (SetProperty(ref _showOrderLines, value))
                {
                    ApplyOrderLinesVisibility(value);
                }
            }
        }

        // ------------------------------------------------------------------
        // Commands
        // ------------------------------------------------------------------
        public ICommand ComputeCommand { get; }

        // ------------------------------------------------------------------
        // Construction
        // ------------------------------------------------------------------
        public CampbellViewModel() : this(new CampbellService()) { }

        public CampbellViewModel(ICampbellService service)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            StatusText = "No Campbell data — load a file, select channels, and click Compute.";
            // No can-execute predicate is given, so all validation of the selections happens
            // inside ExecuteCompute.
            ComputeCommand = new RelayCommand(ExecuteCompute);
        }

        // ------------------------------------------------------------------
        // Channel population
        // ------------------------------------------------------------------

        /// <summary>
        /// Populates the channel selector lists from a collection of loaded TDMS channel data.
        /// </summary>
        public void SetChannels(IEnumerable<TdmsChannelData> channels)
        {
            // The lists are replaced with new instances and then announced through
            // OnPropertyChanged, so bound selectors pick up the new contents.
            _channelDataMap.Clear();
            AvailableChannels = new List<string>();
            // The sentinel is always index 0, ahead of every real channel name.
            AvailableRpmChannels = new List<string> { NoneRpmOption };

            string firstRpmCandidate = null;

            if (channels != null)
            {
                foreach (TdmsChannelData ch in channels)
                {
                    if (ch == null) continue;

                    // Channels without ChannelInfo fall back to ToString() for their list and map
                    // key.
                    string name = ch.ChannelInfo != null ? ch.ChannelInfo.DisplayName : ch.ToString();

                    // The map is case-insensitive and keeps the first channel for a name, but both
                    // lists still receive every entry. Two channels named "Accel" and "ACCEL"
                    // therefore both appear yet resolve to the first one.
                    if (!_channelDataMap.ContainsKey(name))
                        _channelDataMap[name] = ch;

                    AvailableChannels.Add(name);
                    AvailableRpmChannels.Add(name);

                    // Only the first keyword match in enumeration order becomes the automatic RPM
                    // choice.
                    if (firstRpmCandidate == null && IsRpmChannelName(name))
                        firstRpmCandidate = name;
                }
            }

            OnPropertyChanged(nameof(AvailableChannels));
            OnPropertyChanged(nameof(AvailableRpmChannels));

            // Pre-select first vibration channel
            if (string.IsNullOrEmpty(SelectedVibrationChannel) ||
                !_channelDataMap.ContainsKey(SelectedVibrationChannel))
                SelectedVibrationChannel = AvailableChannels.Count > 0 ? AvailableChannels[0] : null;

            // Pre-select an RPM channel if one was auto-detected; otherwise use "(None)"
            if (string.IsNullOrEmpty(SelectedRpmChannel) ||
                (!string.Equals(SelectedRpmChannel, NoneRpmOption, StringComparison.Ordinal) &&
                 !_channelDataMap.ContainsKey(SelectedRpmChannel)))
                SelectedRpmChannel = firstRpmCandidate ?? NoneRpmOption;
        }

        // ------------------------------------------------------------------
        // Compute command execution
        // ------------------------------------------------------------------
        private void ExecuteCompute()
        {
            // The old chart and HasData are reset before validation, so a rejected or failed
            // compute leaves no stale diagram on screen.
            CampbellSeries.Clear();
            HasData = false;
            StatusText = "Computing Campbell diagram…";

            try
            {
                // An empty or unknown selection stops here with a prompt instead of throwing on
                // the dictionary lookup.
                if (string.IsNullOrEmpty(SelectedVibrationChannel) ||
                    !_channelDataMap.ContainsKey(SelectedVibrationChannel))
                {
                    StatusText = "Please select a vibration channel.";
                    return;
                }

                TdmsChannelData vibChannel = _channelDataMap[SelectedVibrationChannel];
                TdmsChannelData rpmChannel = null;

                // The sentinel and an empty selection both count as "no RPM".
                bool hasRpmSelection = !string.IsNullOrEmpty(SelectedRpmChannel) &&
                    !string.Equals(SelectedRpmChannel, NoneRpmOption, StringComparison.Ordinal);

                // An RPM name missing from the map also leaves rpmChannel null, so the service
                // computes against time.
                if (hasRpmSelection && _channelDataMap.ContainsKey(SelectedRpmChannel))
                    rpmChannel = _channelDataMap[SelectedRpmChannel];

                // --- Core computation (blocking — acceptable for reasonable file sizes) ---
                CampbellResult result = _service.Compute(
                    vibChannel,
                    rpmChannel,
                    NumWindows,
                    FftSize,
                    NumOrders);

                // The heatmap is added before the order lines because ApplyOrderLinesVisibility
                // skips index 0 as the heatmap.
                BuildHeatmapSeries(result);
                BuildOrderLineSeries(result);

                HasData = true;
                // The axis label follows HasRpmChannel from the result rather than the user's
                // selection.
                string xLabel = result.HasRpmChannel ? "RPM" : "Time (s)";
                // RpmAxis.Length is reported as the window count whether the X axis is RPM or
                // time.
                StatusText = $"Campbell: {result.RpmAxis.Length} windows × {result.FreqAxis.Length} freq bins | X={xLabel} | {result.NumOrders} order lines";
            }
            catch (Exception ex)
            {
                // Errors from the service or the series builders end here. Any series added before
                // the throw stay in CampbellSeries while HasData remains false.
                DebugHelper.LogException(nameof(CampbellViewModel), ex, nameof(ExecuteCompute));
                StatusText = "Error computing Campbell diagram: " + ex.Message;
            }
        }

        // ------------------------------------------------------------------
        // Chart series builders
        // ------------------------------------------------------------------

        private void BuildHeatmapSeries(CampbellResult result)
        {
            // Rows are analysis windows and columns are frequency bins; an empty result adds no
            // heatmap at all.
            int nRows = result.Amplitudes.GetLength(0);
            int nCols = result.Amplitudes.GetLength(1);

            if (nRows == 0 || nCols == 0) return;

            // SciChart UniformHeatmapDataSeries expects ZValues[y][x] = [nCols × nRows]
            // Our amplitudes are [nWindows × nFreqBins], so transpose.
            double[,] zValues = new double[nCols, nRows];
            // Element [i, j] moves to [j, i], so an 80 × 512 amplitude grid becomes a 512 × 80 Z
            // array.
            for (int i = 0; i < nRows; i++)
                for (int j = 0; j < nCols; j++)
                    zValues[j, i] = result.Amplitudes[i, j];

            double xStart, xStep, yStart, yStep;

            // A uniform heatmap needs a start and a constant step. The step is the average
            // spacing: an RPM axis running 1000 to 3000 over 5 points gives (3000 − 1000) / 4 =
            // 500, and a single point gives step 1.
            if (result.HasRpmChannel)
            {
                double[] xAxis = result.RpmAxis;
                xStart = xAxis.Length > 0 ? xAxis[0] : 0;
                xStep = xAxis.Length > 1 ? (xAxis[xAxis.Length - 1] - xAxis[0]) / (xAxis.Length - 1) : 1;
            }
            else
            {
                double[] xAxis = result.TimeAxis;
                xStart = xAxis.Length > 0 ? xAxis[0] : 0;
                xStep = xAxis.Length > 1 ? (xAxis[xAxis.Length - 1] - xAxis[0]) / (xAxis.Length - 1) : 1;
            }

            double[] freqAxis = result.FreqAxis;
            yStart = freqAxis.Length > 0 ? freqAxis[0] : 0;
            // The frequency step comes only from the first two bins; for example, bins 0, 2.5, 5
            // give a step of 2.5.
            yStep = freqAxis.Length > 1 ? freqAxis[1] - freqAxis[0] : 1;

            var dataSeries = new UniformHeatmapDataSeries<double, double, double>(
                zValues, xStart, xStep, yStart, yStep)
            {
                SeriesName = "Campbell"
            };

            // Colour palette: dark blue → cyan → green → yellow → red
            var palette = new HeatmapColorPalette
            {
                GradientStops = new ObservableCollection<GradientStop>
                {
                    new GradientStop(Colors.DarkBlue, 0.0),
                    new GradientStop(Colors.Cyan,     0.30),
                    new GradientStop(Colors.Green,    0.50),
                    new GradientStop(Colors.Yellow,   0.75),
                    new GradientStop(Colors.Red,      1.0)
                }
            };

            // The palette maps each Z amplitude onto the gradient stops listed above.
            var heatmapSeries = new FastUniformHeatmapRenderableSeries
            {
                DataSeries = dataSeries,
                ColorMap = palette
            };

            CampbellSeries.Add(heatmapSeries);
        }

        private void BuildOrderLineSeries(CampbellResult result)
        {
            // Order lines relate frequency to speed, so they are drawn only when the X axis is
            // RPM.
            if (!result.HasRpmChannel) return;

            // Draws the smaller of NumOrders and the number of line arrays returned; a null
            // OrderLineX yields zero lines.
            int nLines = Math.Min(result.NumOrders, result.OrderLineX?.Length ?? 0);
            for (int k = 0; k < nLines; k++)
            {
                int order = k + 1;
                // Colours cycle through the six entries, so a seventh order (k = 6) reuses white.
                Color baseColor = OrderColors[k % OrderColors.Length];
                // Semi-transparent so the heatmap beneath remains readable
                Color lineColor = Color.FromArgb(178, baseColor.R, baseColor.G, baseColor.B);

                // With AcceptsUnsortedData false, SciChart requires each line's X values to arrive
                // in ascending order. An out-of-order point makes it throw, which ExecuteCompute
                // catches.
                var xySeries = new XyDataSeries<double, double>
                {
                    SeriesName = order + "x",
                    AcceptsUnsortedData = false
                };

                // Suspending updates batches all appends into a single change notification.
                using (xySeries.SuspendUpdates())
                {
                    for (int i = 0; i < result.OrderLineX[k].Length; i++)
                    {
                        double x = result.OrderLineX[k][i];
                        double y = result.OrderLineY[k][i];
                        // Points with NaN X, NaN Y or infinite Y are dropped rather than plotted.
                        if (!double.IsNaN(x) && !double.IsNaN(y) && !double.IsInfinity(y))
                            xySeries.Append(x, y);
                    }
                }

                // IsVisible copies the current toggle, and the dash pattern is 6 units on, 4 off.
                var lineSeries = new FastLineRenderableSeries
                {
                    DataSeries = xySeries,
                    Stroke = lineColor,
                    StrokeThickness = 2,
                    AntiAliasing = true,
                    IsVisible = _showOrderLines,
                    StrokeDashArray = new double[] { 6, 4 }
                };

                CampbellSeries.Add(lineSeries);
            }
        }

        // ------------------------------------------------------------------
        // Helpers
        // ------------------------------------------------------------------

        private void ApplyOrderLinesVisibility(bool visible)
        {
            // The heatmap series is always index 0; order-line series are 1..NumOrders
            for (int i = 1; i < CampbellSeries.Count; i++)
                CampbellSeries[i].IsVisible = visible;
        }

        /// <summary>
        /// Returns false for null or empty names. Otherwise it does an ordinal substring test on
        /// the invariant-lowercased name, so "Vitesse_Arbre" matches through "vitesse".
        /// </summary>
        private static bool IsRpmChannelName(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            string lower = name.ToLowerInvariant();
            foreach (string kw in RpmKeywords)
                if (lower.IndexOf(kw, StringComparison.Ordinal) >= 0)
                    return true;
            return false;
        }
    }
}

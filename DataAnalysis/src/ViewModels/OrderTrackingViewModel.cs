/*
 * Builds an order-spectrum chart from two loaded channels. SetChannels fills a case-insensitive
 * name-to-channel map and the channel list, and pre-selects an RPM channel by keyword match and a
 * vibration channel different from it. ComputeCommand is enabled only while both selections are
 * set and the map is non-empty, so SetChannels must run before anything can be computed.
 * ExecuteCompute looks both names up in the map and passes them, with the samples-per-revolution
 * value, to the injected service. It turns the returned orders and amplitudes into one spectrum
 * line plus vertical marker lines, reporting progress and errors through StatusText and HasData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using System.Windows.Media;
using DataAcquisition.Helpers;
using DataAcquisition.ViewModels;
using DataAnalysis.Services;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;

namespace DataAnalysis.ViewModels
{
    /// <summary>
    /// ViewModel for the Order Tracking feature: resamples a vibration
    /// channel into the angular domain using a tachometer (RPM) channel and
    /// exposes an order spectrum series ready to be plotted by SciChart.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class OrderTrackingViewModel : BaseViewModel
    {
        /// <summary>
        /// Matched as case-insensitive substrings of either the channel name or the display name,
        /// so a name such as "MotorSpeed" or "Tach1" counts as an RPM channel.
        /// </summary>
        private static readonly string[] RpmKeywords = { "rpm", "speed", "vitesse", "tacho", "rotation", "tach" };
        /// <summary>
        /// Marker positions on the order axis; any value above the result's MaxOrder is skipped, so
        /// a MaxOrder of 5.0 yields only the 1x to 4x markers.
        /// </summary>
        private static readonly int[] ReferenceOrders = { 1, 2, 3, 4, 6, 8 };
        private static readonly Color SpectrumColor = Color.FromRgb(0, 180, 255);
        private static readonly Color ReferenceColor = Color.FromRgb(255, 87, 34);

        private readonly IOrderTrackingService _service;
        /// <summary>
        /// Keys are compared ignoring case, so two channels whose display names differ only in case
        /// share one entry, and the later one overwrites the earlier.
        /// </summary>
        private readonly Dictionary<string, TdmsChannelData> _channelDataMap =
            new Dictionary<string, TdmsChannelData>(StringComparer.OrdinalIgnoreCase);

        private bool _hasData;
        private string _statusText;
        private List<string> _availableChannels;
        private string _selectedVibrationChannel;
        private string _selectedRpmChannel;
        /// <summary>
        /// Starts at 128, one of the SamplesPerRevOptions; the setter does not check the value, so
        /// whatever the UI binds is passed to the service unchanged.
        /// </summary>
        private int _samplesPerRevolution = 128;
        private bool _isRpmChannelAvailable;

        /// <summary>
        /// Parameterless constructor that wires up the concrete service, while the other overload
        /// accepts any IOrderTrackingService implementation.
        /// </summary>
        public OrderTrackingViewModel()
            : this(new OrderTrackingService())
        {
        }

        public OrderTrackingViewModel(IOrderTrackingService service)
        {
            // A null service is rejected here because ExecuteCompute calls it without further
            // checks.
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _availableChannels = new List<string>();
            OrderSeries = new System.Collections.ObjectModel.ObservableCollection<IRenderableSeries>();
            SamplesPerRevOptions = new List<int> { 64, 128, 256, 512 };
            StatusText = "Select vibration and RPM channels, then click Compute.";

            // CanCompute reads the selection fields and the map, so the command's enabled state
            // follows SetChannels and the two selection setters.
            ComputeCommand = new RelayCommand(ExecuteCompute, CanCompute);
        }

        /// <summary>
        /// Observable collection of renderable series for the order spectrum chart.
        /// Typically contains one FastLineRenderableSeries for the spectrum and
        /// additional FastLineRenderableSeries for reference order markers.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<IRenderableSeries> OrderSeries { get; }

        /// <summary>Indicates whether a successful order-spectrum computation is available.</summary>
        public bool HasData
        {
            get { return _hasData; }
            private set { SetProperty(ref _hasData, value, "HasData"); }
        }

        /// <summary>User-facing status / error text.</summary>
        public string StatusText
        {
            get { return _statusText; }
            private set { SetProperty(ref _statusText, value, "StatusText"); }
        }

        /// <summary>Display names of all TDMS channels loaded in the session.</summary>
        public List<string> AvailableChannels
        {
            get { return _availableChannels; }
            private set { SetProperty(ref _availableChannels, value, "AvailableChannels"); }
        }

        /// <summary>Display name of the vibration channel selected by the user.</summary>
        public string SelectedVibrationChannel
        {
            get { return _selectedVibrationChannel; }
            set { SetProperty(ref _selectedVibrationChannel, value, "SelectedVibrationChannel"); }
        }

        /// <summary>Display name of the tachometer (RPM) channel selected by the user.</summary>
        public string SelectedRpmChannel
        {
            get { return _selectedRpmChannel; }
            set { SetProperty(ref _selectedRpmChannel, value, "SelectedRpmChannel"); }
        }

        /// <summary>Target angular samples per revolution.</summary>
        public int SamplesPerRevolution
        {
            get { return _samplesPerRevolution; }
            set { SetProperty(ref _samplesPerRevolution, value, "SamplesPerRevolution"); }
        }

        /// <summary>Available samples-per-revolution options for the UI combo box.</summary>
        public List<int> SamplesPerRevOptions { get; }

        /// <summary>Whether an RPM-like channel was detected in the current session.</summary>
        public bool IsRpmChannelAvailable
        {
            get { return _isRpmChannelAvailable; }
            private set { SetProperty(ref _isRpmChannelAvailable, value, "IsRpmChannelAvailable"); }
        }

        /// <summary>Command: compute the order spectrum and populate the chart.</summary>
        public ICommand ComputeCommand { get; }

        /// <summary>
        /// Sets the available channels from the current TDMS session.
        /// Auto-detects and pre-selects the RPM channel (name contains
        /// 'rpm', 'speed', 'vitesse', 'tacho', 'rotation' or 'tach').
        /// </summary>
        public void SetChannels(IEnumerable<TdmsChannelData> channels)
        {
            // Entries from a previously loaded session are dropped so that stale channels cannot
            // be looked up by ExecuteCompute.
            _channelDataMap.Clear();

            var names = new List<string>();
            string detectedRpm = null;

            if (channels != null)
            {
                foreach (var channel in channels)
                {
                    if (channel == null) continue;

                    // A channel without ChannelInfo gets an empty name and is then skipped with
                    // the nameless ones.
                    string displayName = channel.ChannelInfo != null
                        ? channel.ChannelInfo.DisplayName
                        : string.Empty;

                    if (string.IsNullOrEmpty(displayName))
                        continue;

                    // The indexer replaces any existing entry instead of throwing, but names still
                    // receives the repeated name, so the list can contain duplicates that map to a
                    // single channel.
                    _channelDataMap[displayName] = channel;
                    names.Add(displayName);

                    // Only the first matching channel becomes the RPM candidate; later matches are
                    // still listed but are not auto-selected.
                    if (detectedRpm == null && IsRpmLikeName(channel.ChannelInfo))
                    {
                        detectedRpm = displayName;
                    }
                }
            }

            AvailableChannels = names;
            IsRpmChannelAvailable = detectedRpm != null;
            // Assigned even when nothing was detected, which clears an RPM selection left from an
            // earlier session.
            SelectedRpmChannel = detectedRpm;

            // If only one channel, pre-select it as the vibration channel.
            if (names.Count == 1)
            {
                // With a single channel, it becomes the vibration selection even if it was also
                // detected as the RPM channel, so both selections can name the same channel.
                SelectedVibrationChannel = names[0];
            }
            else if (names.Count > 1)
            {
                // Takes the first name that is not the detected RPM channel, or simply the first
                // name when none was detected; with names ["Tacho", "Accel"] the RPM selection is
                // "Tacho" and the vibration selection is "Accel". If every name equals the RPM
                // name, the previous vibration selection is kept.
                foreach (string n in names)
                {
                    if (!string.Equals(n, detectedRpm, StringComparison.OrdinalIgnoreCase))
                    {
                        SelectedVibrationChannel = n;
                        break;
                    }
                }
            }
            else
            {
                SelectedVibrationChannel = null;
            }

            // Series from the previous channels are removed so the chart never shows results that
            // belong to another session.
            OrderSeries.Clear();
            HasData = false;
            StatusText = IsRpmChannelAvailable
                ? "Select vibration and RPM channels, then click Compute."
                : "No RPM channel detected — please select the RPM channel manually.";
        }

        private bool CanCompute()
        {
            // Only checks that names are set, not that they exist in the map; ExecuteCompute does
            // that lookup and reports a missing channel.
            return !string.IsNullOrEmpty(_selectedVibrationChannel) &&
                   !string.IsNullOrEmpty(_selectedRpmChannel) &&
                   _channelDataMap.Count > 0;
        }

        private void ExecuteCompute()
        {
            // Repeats the command's guard so a direct invocation without selections does nothing.
            if (!CanCompute()) return;

            // Clearing before the work means that every early return below leaves an empty chart
            // with HasData false and only the status message.
            OrderSeries.Clear();
            HasData = false;
            StatusText = "Computing order spectrum...";

            TdmsChannelData vibrationChannel;
            if (!_channelDataMap.TryGetValue(_selectedVibrationChannel, out vibrationChannel) || vibrationChannel == null)
            {
                StatusText = "Vibration channel data not available.";
                return;
            }

            TdmsChannelData rpmChannel;
            if (!_channelDataMap.TryGetValue(_selectedRpmChannel, out rpmChannel) || rpmChannel == null)
            {
                StatusText = "RPM channel data not available.";
                return;
            }

            OrderTrackingResult result;
            try
            {
                // Any exception from the service is logged and shown to the user, and the method
                // returns without building series.
                result = _service.Compute(vibrationChannel, rpmChannel, _samplesPerRevolution);
            }
            catch (Exception ex)
            {
                DebugHelper.LogException("OrderTrackingViewModel", ex, "ExecuteCompute");
                StatusText = "Order tracking error: " + ex.Message;
                return;
            }

            // The loop below reads Amplitudes at every index of Orders, so the service result is
            // expected to have Amplitudes at least as long as Orders.
            if (result == null || result.Orders == null || result.Orders.Length == 0)
            {
                StatusText = "No order spectrum produced — check channel data.";
                return;
            }

            // Primary order spectrum series
            var spectrumSeries = new XyDataSeries<double, double>
            {
                SeriesName = "Order Spectrum",
                AcceptsUnsortedData = false
            };
            // Suspending updates batches all appends into a single refresh when the using block
            // ends, instead of one refresh for each point.
            using (spectrumSeries.SuspendUpdates())
            {
                for (int i = 0; i < result.Orders.Length; i++)
                {
                    spectrumSeries.Append(result.Orders[i], result.Amplitudes[i]);
                }
            }

            var spectrumRenderable = new FastLineRenderableSeries
            {
                DataSeries = spectrumSeries,
                Stroke = SpectrumColor,
                StrokeThickness = 2,
                AntiAliasing = true
            };
            OrderSeries.Add(spectrumRenderable);

            // Reference order markers (1x, 2x, 3x, 4x, 6x, 8x) — vertical
            // lines from zero up to the spectrum's peak amplitude. Only added
            // for orders that do not exceed the max order.
            double peakAmplitude = FindPeak(result.Amplitudes);

            // Every marker uses the same height, the peak of the whole spectrum, rather than the
            // spectrum value at that order.
            foreach (int refOrder in ReferenceOrders)
            {
                if (refOrder > result.MaxOrder) continue;

                double amplitudeAtOrder = InterpolateAmplitude(result.Orders, result.Amplitudes, refOrder);

                var markerSeries = new XyDataSeries<double, double>
                {
                    SeriesName = refOrder + "x",
                    AcceptsUnsortedData = false
                };
                // Both points share the X value refOrder, so the segment is vertical and keeps X
                // non-decreasing, which the series requires because it does not accept unsorted
                // data.
                using (markerSeries.SuspendUpdates())
                {
                    // Vertical line from 0 to the peak amplitude
                    markerSeries.Append(refOrder, 0.0);
                    markerSeries.Append(refOrder, peakAmplitude);
                }

                var markerRenderable = new FastLineRenderableSeries
                {
                    DataSeries = markerSeries,
                    Stroke = ReferenceColor,
                    StrokeThickness = 1,
                    AntiAliasing = false
                };
                OrderSeries.Add(markerRenderable);
            }

            HasData = true;
            // F0 rounds the mean RPM to a whole number and F1 keeps one decimal of the max order,
            // so 1498.6 and 12.34 display as "1499" and "12.3".
            StatusText = string.Format("Mean RPM: {0:F0}  |  Max order: {1:F1}  |  Samples/rev: {2}  |  Bins: {3}",
                result.MeanRpm, result.MaxOrder, _samplesPerRevolution, result.Orders.Length);
        }

        // Checks if a channel's name suggests it is an RPM / tachometer channel.
        private static bool IsRpmLikeName(TdmsChannelInfo info)
        {
            // A null info cannot be classified and counts as not RPM; null names are treated as
            // empty strings, which contain no keyword.
            if (info == null) return false;

            string channelName = info.ChannelName ?? string.Empty;
            string displayName = info.DisplayName ?? string.Empty;

            // Each keyword is tried against both names before the next one, and the first hit
            // returns true.
            foreach (string keyword in RpmKeywords)
            {
                if (channelName.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
                if (displayName.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Starting from 0.0 means the result is never negative: an empty array or all-negative
        /// amplitudes give 0, and the markers then collapse to zero height.
        /// </summary>
        private static double FindPeak(double[] amplitudes)
        {
            double peak = 0.0;
            for (int i = 0; i < amplitudes.Length; i++)
            {
                if (amplitudes[i] > peak) peak = amplitudes[i];
            }
            return peak;
        }

        /// <summary>
        /// Linear interpolation over orders, which must be in ascending order; a target outside the
        /// range is clamped to the first or last amplitude.
        /// </summary>
        private static double InterpolateAmplitude(double[] orders, double[] amplitudes, double targetOrder)
        {
            if (orders.Length == 0) return 0.0;
            if (targetOrder <= orders[0]) return amplitudes[0];
            if (targetOrder >= orders[orders.Length - 1]) return amplitudes[orders.Length - 1];

            for (int i = 0; i < orders.Length - 1; i++)
            {
                if (orders[i] <= targetOrder && orders[i + 1] >= targetOrder)
                {
                    // With orders [1.9, 2.1], amplitudes [4, 6] and target 2, t is 0.5 and the
                    // result is 5.
                    double t = (targetOrder - orders[i]) / (orders[i + 1] - orders[i]);
                    return amplitudes[i] + t * (amplitudes[i + 1] - amplitudes[i]);
                }
            }

            // Reached only when no adjacent pair brackets the target, which cannot happen for
            // ascending orders inside the clamped range.
            return amplitudes[orders.Length - 1];
        }
    }
}

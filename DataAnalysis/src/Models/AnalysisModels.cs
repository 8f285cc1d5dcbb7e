/*
 * Plain data classes for channel metadata, loaded sample arrays, chart series and chart
 * configuration, and the saved layout of the analysis page. A TdmsFileInfo lists TdmsChannelInfo
 * descriptors. A TdmsChannelData pairs one descriptor with its values, timestamps and rate. The
 * classes hold values only; the one piece of logic is the three type flags on TdmsChannelInfo.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using DataAcquisition.Models;

namespace DataAnalysis.Models
{
    /// <summary>
    /// Channels starts as an empty list rather than null, so a freshly created file info can be
    /// iterated straight away.
    /// </summary>
    public class TdmsFileInfo
    {
        public string FilePath { get; set; } = string.Empty;
        public string BaseName { get; set; } = string.Empty;
        public DateTime FileDateTime { get; set; }
        public List<TdmsChannelInfo> Channels { get; set; } = new List<TdmsChannelInfo>();
    }

    public class TdmsChannelInfo
    {
        public string ChannelName { get; set; } = string.Empty;
        public string GroupName { get; set; } = string.Empty;
        /// <summary>
        /// ChannelType defaults to Unknown, which leaves IsTimestamp, IsSignal and IsMetric all
        /// false until a type is assigned.
        /// </summary>
        public TdmsChannelType ChannelType { get; set; } = TdmsChannelType.Unknown;
        public string Unit { get; set; } = string.Empty;
        /// <summary>
        /// DataCount divided by SampleRate gives a channel's duration in seconds; for example,
        /// 10000 samples at 1000 Hz is 10 s.
        /// </summary>
        public long DataCount { get; set; }
        public long StartIndex { get; set; }
        public double SampleRate { get; set; }
        public Color Color { get; set; } = Colors.Blue;
        public bool IsSelected { get; set; }
        /// <summary>
        /// The three flags compare against a single enum value, so at most one of them can be true
        /// at a time.
        /// </summary>
        public bool IsTimestamp => ChannelType == TdmsChannelType.Timestamp;
        public bool IsSignal => ChannelType == TdmsChannelType.Signal;
        public bool IsMetric => ChannelType == TdmsChannelType.Metric;
    }

    public enum TdmsChannelType
    {
        Signal,
        Metric,
        Timestamp,
        Unknown
    }

    public class TdmsChannelData
    {
        public TdmsChannelInfo ChannelInfo { get; set; } = new TdmsChannelInfo();
        /// <summary>
        /// Values and Timestamps default to empty arrays, not null. A SampleRate of zero or less
        /// counts as unknown, and the rate must then come from the timestamps.
        /// </summary>
        public double[] Values { get; set; } = Array.Empty<double>();
        public DateTime[] Timestamps { get; set; } = Array.Empty<DateTime>();
        public DateTime StartTime { get; set; }
        public double SampleRate { get; set; }
        public long TotalSamples { get; set; }
    }

    public class ChartSeriesConfig
    {
        public string ChannelName { get; set; } = string.Empty;
        public Color LineColor { get; set; } = Colors.Blue;
        public double LineThickness { get; set; } = 1.5;
        public bool Visible { get; set; } = true;
        public string DisplayName { get; set; } = string.Empty;
        public SignalProcessingConfig ProcessingConfig { get; set; }
        /// <summary>
        /// CheckedOperation starts as RmsValue with CheckedOperationSet false, so only the flag
        /// tells an explicit RmsValue choice apart from the default.
        /// </summary>
        public AnalysisOperationType CheckedOperation { get; set; } = AnalysisOperationType.RmsValue;
        public bool CheckedOperationSet { get; set; } = false;
    }

    public enum AnalysisOperationType
    {
        RmsValue,
        PeakValue,
        TimeDomain,
        FrequencyDomain,
        MetricDisplay
    }

    public class AnalysisChartConfig
    {
        public List<ChartSeriesConfig> Series { get; set; } = new List<ChartSeriesConfig>();
        public AnalysisOperationType Operation { get; set; }
        public bool LiveMode { get; set; } = true;
        /// <summary>
        /// New chart configurations start in live mode with a cap of 10000 data points.
        /// </summary>
        public int MaxDataPoints { get; set; } = 10000;
    }

    /// <summary>
    /// Persisted state of the analysis chart page.
    /// </summary>
    public class AnalysisChartState
    {
        public string TmpFilePath { get; set; } = string.Empty;
        public string RefFilePath { get; set; } = string.Empty;

        // Ref series display properties
        public string RefChannelName { get; set; } = string.Empty;
        /// <summary>
        /// The reference colour is kept as a hex string rather than a Color value.
        /// </summary>
        public string RefColorHex { get; set; } = "#FF0000";
        public double RefLineThickness { get; set; } = 1.5;

        // Split ratios for the 3-row grid sections
        public double SplitRow1 { get; set; } = 0.30;   // search & lists section
        public double SplitRow2 { get; set; } = 0.40;   // options section

        // Chart grid row split (top/bottom chart sections)
        public double ChartGridSplit { get; set; } = 0.5;

        // Column splitter positions
        public double ColFileBrowserWidth { get; set; } = 180;
        public double ColChannelListsWidth { get; set; } = 250;

        // Expander collapsed states
        public bool FileBrowserCollapsed { get; set; } = false;
        public bool MetricExpanderCollapsed { get; set; } = false;
        public bool SignalExpanderCollapsed { get; set; } = false;
        public bool ProcessingOptionsCollapsed { get; set; } = false;
        public bool DisplayOptionsCollapsed { get; set; } = false;
        public bool DisplayOptionsFftCollapsed { get; set; } = false;
        public bool DisplayOptionsSpecCollapsed { get; set; } = false;
        public bool DisplayOptionsEnvCollapsed { get; set; } = false;
        public bool DisplayOptionsOrderTrackCollapsed { get; set; } = false;
        public bool DisplayOptionsFreqDomainCollapsed { get; set; } = false;
        public bool DisplayOptionsTimeDomainCollapsed { get; set; } = false;
        public bool DisplayOptionsStatisticsCollapsed { get; set; } = false;
        public bool ChartSelectionCollapsed { get; set; } = false;
        public bool PlaybackControlsCollapsed { get; set; } = false;

        // Bottom ToolBar
        public string ToolBarHorizontalPosition { get; set; } = "Right";
        public string ToolBarVerticalPosition { get; set; } = "Bottom";
        public double ToolBarHorizontalOffset { get; set; } = 0;
        public double ToolBarVerticalOffset { get; set; } = 0;
        public bool ToolBarSynchronizeAxes { get; set; } = false;
        public bool IsSpecToolbarAlwaysVisible { get; set; } = false;
    }
}

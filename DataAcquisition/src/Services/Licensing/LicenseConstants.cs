/*
 * Holds the licensing catalogue as string ids and lookup tables, plus static helpers that search
 * them. Feature, product and application ids are plain strings, and several constants share one
 * value, so "DataAcquisition" is a feature id, a product id and an application id at once and
 * compares equal under each name. ALL_FEATURES is the only table the helpers search for display
 * names and categories. The per-application tables, the trial list and the application list are
 * separate arrays that nothing here checks against it. FeatureDefinition and ApplicationDefinition
 * are the immutable records held in those arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataAcquisition.Services.Licensing
{
    public static class LicenseConstants
    {
        /// <summary>
        /// All of these are const, so their values are copied into every assembly that uses them at
        /// compile time; after changing one, rebuild every consumer, not only this project.
        /// </summary>
        public const string APPLICATION_NAME = "TestExpertEnergy";
        public const string LICENSE_FILENAME = "license.lic";
        public const string LICENSE_FILENAME_ANA = "license_ana.lic";
        public const string LICENSE_FILENAME_REP = "license_rep.lic";
        /// <summary>
        /// Stored Base64-encoded as a compile-time constant; nothing in this file decodes or reads
        /// it.
        /// </summary>
        public const string PUBLIC_KEY_BASE64 = "PFJTQUtleVZhbHVlPjxNb2R1bHVzPjEvd2R3YmZIb0hnclB3bmQvUFJpWWdHam8xUVZPMXo4NFBObkN5bnpPVnUxUkxHQmErdlNBam82UmVSL1IxQWgrZUF2L3E0Uk8rK2xoeDNzTXpiM3JPVytyemM1cXk3L2RCZFY5YzdkNVFhdGdDeWVubnUyRDBGQ2lQM1NQbUVrbFBaRWFLOG91K21mTEtYUUtXMnRQY2FXNFZRNTMzbTYzMlhqQlR6VlVESHBjQ3hGakFKTDk1azZvb0wzYVorckxGNStWdHc4OFNkWGlUaFpFbW0yMVFiK1ZmQm4vQU1SeC9ySFF0UnFBUnIxMXA0Q0ZDcnZOdXAxak5vd2kyTy91WVBtcm9mUERXdmtZVWpwbEJoVTd5VGJ0bG9Ja21sUzdvVEd6ZVNSVk5rZlZjNGRDeVhMSUZJU1FiL2tsS2tMeTk5ZzkzcmlncE9EMkFpZ05iSFFlUT09PC9Nb2R1bHVzPjxFeHBvbmVudD5BUUFCPC9FeHBvbmVudD48L1JTQUtleVZhbHVlPg==";
        public const int TRIAL_DAYS = 15;
        /// <summary>
        /// Application-level ids carry the same strings as the PRODUCT_* and APP_* constants below,
        /// so each matching pair compares equal and IsApplication accepts any of them.
        /// </summary>
        public const string FEATURE_DATA_ACQUISITION = "DataAcquisition";
        public const string FEATURE_DATA_ANALYSIS = "DataAnalysis";
        public const string FEATURE_DATA_REPORTING = "DataReporting";
        public const string FEATURE_REPORTING_PROJECTS = "ReportingProjects";
        public const string FEATURE_REPORTING_TEMPLATES = "ReportingTemplates";
        public const string FEATURE_REPORTING_EXPORT_DOCX = "ReportingExportDocx";
        public const string FEATURE_REPORTING_PRINT = "ReportingPrint";
        public const string FEATURE_ANALYSIS_MULTICHANNEL = "AnalysisMultiChannel";
        public const string FEATURE_ANALYSIS_TIMELINE = "AnalysisTimeline";
        public const string FEATURE_ANALYSIS_SYNC_CURSOR = "AnalysisSyncCursor";
        public const string FEATURE_ANALYSIS_STATISTICS = "AnalysisStatistics";
        public const string FEATURE_ANALYSIS_ORBIT = "AnalysisOrbit";
        public const string FEATURE_ANALYSIS_FFT = "AnalysisFFT";
        public const string FEATURE_ANALYSIS_TREND = "AnalysisTrend";
        public const string FEATURE_ANALYSIS_SPECTROGRAM = "AnalysisSpectrogram";
        public const string FEATURE_ANALYSIS_ENVELOPE = "AnalysisEnvelope";
        public const string FEATURE_ANALYSIS_ORDER_TRACKING = "AnalysisOrderTracking";
        public const string FEATURE_ANALYSIS_CAMPBELL = "AnalysisCampbell";
        public const string FEATURE_ANALYSIS_DATA_TABLE = "AnalysisDataTable";
        public const string FEATURE_ANALYSIS_REPROCESSING = "AnalysisReprocessing";
        /// <summary>
        /// These hold the same three values as FEATURE_DATA_* above, so comparing a PRODUCT_ id
        /// with the FEATURE_ or APP_ id of the same application yields true.
        /// </summary>
        public const string PRODUCT_DATA_ACQUISITION = "DataAcquisition";
        public const string PRODUCT_DATA_ANALYSIS = "DataAnalysis";
        public const string PRODUCT_DATA_REPORTING = "DataReporting";
        public const string APP_DATA_ACQUISITION = "DataAcquisition";
        public const string APP_DATA_ANALYSIS = "DataAnalysis";
        public const string APP_DATA_REPORTING = "DataReporting";
        /// <summary>
        /// Acquisition-side ids: these 24 plus the two core ids make up ALL_FEATURES, while the
        /// Reporting* and Analysis* ids above appear only in the per-application tables and the
        /// trial list.
        /// </summary>
        public const string FEATURE_PROJECT_SETUP = "ProjectSetup";
        public const string FEATURE_TASK_SAMPLE_RATE = "TaskAndSampleRate";
        public const string FEATURE_TRIGGER_SETUP = "TriggerSetup";
        public const string FEATURE_SHAFT_VIBRATIONS = "ShaftVibrations";
        public const string FEATURE_CHANNEL_MONITORING = "ChannelMonitoring";
        public const string FEATURE_APP_SETTINGS = "AppSettings";
        public const string FEATURE_CHANNEL_SELECTION = "ChannelSelection";
        public const string FEATURE_REMOTE_MONITORING = "RemoteMonitoring";
        public const string FEATURE_CHART_TIME = "ChartTime";
        public const string FEATURE_CHART_TIME_HISTORY = "ChartTimeHistory";
        public const string FEATURE_CHART_TREND = "ChartTrend";
        public const string FEATURE_CHART_TREND_TABLE = "ChartTrendTable";
        public const string FEATURE_CHART_TREND_DASHBOARD = "ChartTrendDashboard";
        public const string FEATURE_CHART_ORBIT = "ChartOrbit";
        public const string FEATURE_CHART_FFT = "ChartFFT";
        public const string FEATURE_CHART_TIF_WAVEFORM = "ChartTIFWaveform";
        public const string FEATURE_CHART_RUNNER_UNBALANCE = "ChartRunnerUnbalance";
        public const string FEATURE_DISPLAY_POWER_METER = "DisplayPowerMeter";
        public const string FEATURE_TOOL_SNAPSHOT = "ToolSnapshot";
        public const string FEATURE_TOOL_OPEN_TDMS = "ToolOpenTDMS";
        public const string FEATURE_FUNCTION_GENERATOR = "FunctionGenerator";
        public const string FEATURE_WATTSON_MARK_II = "WattsOnMarkII";
        public const string FEATURE_EXPORT_CSV = "ExportCSV";
        public const string FEATURE_EXPORT_EXCEL = "ExportExcel";

        /// <summary>
        /// Case-sensitive ordinal match against the three application ids, unlike the lookups below
        /// that ignore case; "dataanalysis" and null both return false.
        /// </summary>
        public static bool IsApplication(string id)
        {
            return id == FEATURE_DATA_ACQUISITION || id == FEATURE_DATA_ANALYSIS || id == FEATURE_DATA_REPORTING;
        }

        /// <summary>
        /// One entry per application, with UI text and a hex colour string;
        /// GetApplicationDefinition searches it, and every entry is marked as developed.
        /// </summary>
        public static readonly ApplicationDefinition[] ALL_APPLICATIONS = new[]
        {
            new ApplicationDefinition(FEATURE_DATA_ACQUISITION, "Data Acquisition",
                "Real-time data acquisition and monitoring.", "#245D71", true),
            new ApplicationDefinition(FEATURE_DATA_ANALYSIS, "Data Analysis",
                "Post-acquisition analysis from TDMS files.", "#FF9800", true),
            new ApplicationDefinition(FEATURE_DATA_REPORTING, "Data Reporting",
                "Report generation from acquired and analysed data.", "#9C27B0", true),
        };

        /// <summary>
        /// Holds 41 ids covering the acquisition, analysis and reporting features, but leaves out
        /// AppSettings, ChannelSelection and ChartTrendDashboard, which ALL_FEATURES does list;
        /// entries are not validated against any table.
        /// </summary>
        public static readonly string[] TRIAL_FEATURES = new[]
        {
            FEATURE_DATA_ACQUISITION, FEATURE_DATA_ANALYSIS, FEATURE_PROJECT_SETUP,
            FEATURE_TASK_SAMPLE_RATE, FEATURE_TRIGGER_SETUP, FEATURE_SHAFT_VIBRATIONS,
            FEATURE_CHANNEL_MONITORING, FEATURE_CHART_TIME, FEATURE_CHART_TIME_HISTORY,
            FEATURE_CHART_TREND, FEATURE_CHART_TREND_TABLE, FEATURE_CHART_ORBIT,
            FEATURE_CHART_FFT, FEATURE_CHART_TIF_WAVEFORM, FEATURE_CHART_RUNNER_UNBALANCE,
            FEATURE_DISPLAY_POWER_METER,
            FEATURE_TOOL_SNAPSHOT, FEATURE_TOOL_OPEN_TDMS, FEATURE_FUNCTION_GENERATOR,
            FEATURE_WATTSON_MARK_II, FEATURE_EXPORT_CSV, FEATURE_EXPORT_EXCEL,
            FEATURE_REMOTE_MONITORING,
            FEATURE_DATA_REPORTING, FEATURE_REPORTING_PROJECTS,
            FEATURE_REPORTING_TEMPLATES, FEATURE_REPORTING_EXPORT_DOCX, FEATURE_REPORTING_PRINT,
            FEATURE_ANALYSIS_MULTICHANNEL, FEATURE_ANALYSIS_TIMELINE, FEATURE_ANALYSIS_SYNC_CURSOR,
            FEATURE_ANALYSIS_STATISTICS, FEATURE_ANALYSIS_ORBIT, FEATURE_ANALYSIS_FFT,
            FEATURE_ANALYSIS_TREND, FEATURE_ANALYSIS_SPECTROGRAM, FEATURE_ANALYSIS_ENVELOPE,
            FEATURE_ANALYSIS_ORDER_TRACKING, FEATURE_ANALYSIS_CAMPBELL, FEATURE_ANALYSIS_DATA_TABLE,
            FEATURE_ANALYSIS_REPROCESSING
        };

        /// <summary>
        /// Reporting sub-features with labels and groupings; none of these ids is in ALL_FEATURES,
        /// so GetDisplayName and GetFeaturesByCategory never see them.
        /// </summary>
        public static readonly FeatureDefinition[] DATAREPORTING_FEATURES = new[]
        {
            new FeatureDefinition(FEATURE_REPORTING_PROJECTS, "Project Management", "Features"),
            new FeatureDefinition(FEATURE_REPORTING_TEMPLATES, "Custom Templates", "Features"),
            new FeatureDefinition(FEATURE_REPORTING_EXPORT_DOCX, "DOCX Export", "Export"),
            new FeatureDefinition(FEATURE_REPORTING_PRINT, "Print", "Export"),
        };

        /// <summary>
        /// Analysis sub-features, plus the two export ids that ALL_FEATURES also lists with the
        /// same labels; only those two are reachable through GetDisplayName, so
        /// GetDisplayName("AnalysisFFT") returns "AnalysisFFT", not "FFT Analysis".
        /// </summary>
        public static readonly FeatureDefinition[] DATAANALYSIS_FEATURES = new[]
        {
            new FeatureDefinition(FEATURE_ANALYSIS_FFT, "FFT Analysis", "Analysis"),
            new FeatureDefinition(FEATURE_ANALYSIS_ORBIT, "Orbit Chart", "Analysis"),
            new FeatureDefinition(FEATURE_ANALYSIS_TREND, "Trend Analysis", "Analysis"),
            new FeatureDefinition(FEATURE_ANALYSIS_SPECTROGRAM, "Spectrogram", "Analysis"),
            new FeatureDefinition(FEATURE_ANALYSIS_ENVELOPE, "Envelope Analysis", "Analysis"),
            new FeatureDefinition(FEATURE_ANALYSIS_ORDER_TRACKING, "Order Tracking", "Analysis"),
            new FeatureDefinition(FEATURE_ANALYSIS_CAMPBELL, "Campbell Diagram", "Analysis"),
            new FeatureDefinition(FEATURE_ANALYSIS_DATA_TABLE, "Data Table", "Analysis"),
            new FeatureDefinition(FEATURE_ANALYSIS_REPROCESSING, "Reprocessing", "Analysis"),
            new FeatureDefinition(FEATURE_ANALYSIS_MULTICHANNEL, "Multi-channel View", "Display"),
            new FeatureDefinition(FEATURE_ANALYSIS_TIMELINE, "Timeline Navigation", "Display"),
            new FeatureDefinition(FEATURE_ANALYSIS_SYNC_CURSOR, "Synchronized Cursor", "Display"),
            new FeatureDefinition(FEATURE_ANALYSIS_STATISTICS, "Statistics Panel", "Display"),
            new FeatureDefinition(FEATURE_EXPORT_CSV, "CSV Export", "Export"),
            new FeatureDefinition(FEATURE_EXPORT_EXCEL, "Excel Export", "Export"),
        };

        /// <summary>
        /// The catalogue the helpers search: 26 entries across the Core, Configuration, Charts,
        /// Power &amp; Energy, Tools and Export categories. Its Length is the denominator of the
        /// percentage in LicenseInfo.EditionName, so adding or removing an entry changes which
        /// edition name a given feature count maps to.
        /// </summary>
        public static readonly FeatureDefinition[] ALL_FEATURES = new[]
        {
            new FeatureDefinition(FEATURE_DATA_ACQUISITION, "Data Acquisition", "Core"),
            new FeatureDefinition(FEATURE_DATA_ANALYSIS, "Data Analysis", "Core"),

            new FeatureDefinition(FEATURE_PROJECT_SETUP, "Project Setup", "Configuration"),
            new FeatureDefinition(FEATURE_TASK_SAMPLE_RATE, "Task & Sample Rate", "Configuration"),
            new FeatureDefinition(FEATURE_TRIGGER_SETUP, "Trigger Setup", "Configuration"),
            new FeatureDefinition(FEATURE_SHAFT_VIBRATIONS, "Shaft Vibrations/Balancing", "Configuration"),
            new FeatureDefinition(FEATURE_CHANNEL_MONITORING, "Channel Monitoring", "Configuration"),
            new FeatureDefinition(FEATURE_APP_SETTINGS, "App Settings", "Configuration"),
            new FeatureDefinition(FEATURE_CHANNEL_SELECTION, "Channel Selection", "Configuration"),
            new FeatureDefinition(FEATURE_REMOTE_MONITORING, "Remote Monitoring", "Configuration"),

            new FeatureDefinition(FEATURE_CHART_TIME, "Time Chart", "Charts"),
            new FeatureDefinition(FEATURE_CHART_TREND, "Trend Chart", "Charts"),
            new FeatureDefinition(FEATURE_CHART_TIME_HISTORY, "Time History Chart", "Charts"),
            new FeatureDefinition(FEATURE_CHART_TREND_TABLE, "Trend Table", "Charts"),
            new FeatureDefinition(FEATURE_CHART_TREND_DASHBOARD, "Trend Dashboard", "Charts"),
            new FeatureDefinition(FEATURE_CHART_ORBIT, "Orbit Chart", "Charts"),
            new FeatureDefinition(FEATURE_CHART_FFT, "FFT Chart", "Charts"),
            new FeatureDefinition(FEATURE_CHART_TIF_WAVEFORM, "TIF & Waveform", "Charts"),
            new FeatureDefinition(FEATURE_CHART_RUNNER_UNBALANCE, "Runner Unbalance", "Charts"),

            new FeatureDefinition(FEATURE_DISPLAY_POWER_METER, "Power Meter (Signal Assignment)", "Power & Energy"),
            new FeatureDefinition(FEATURE_WATTSON_MARK_II, "WattsOn-Mark-II (Device)", "Power & Energy"),

            new FeatureDefinition(FEATURE_TOOL_SNAPSHOT, "Snapshot Tool", "Tools"),
            new FeatureDefinition(FEATURE_TOOL_OPEN_TDMS, "Open TDMS File", "Tools"),
            new FeatureDefinition(FEATURE_FUNCTION_GENERATOR, "Function Generator", "Tools"),

            new FeatureDefinition(FEATURE_EXPORT_CSV, "CSV Export", "Export"),
            new FeatureDefinition(FEATURE_EXPORT_EXCEL, "Excel Export", "Export"),
        };

        public static string GetDisplayName(string featureId)
        {
            // Null or empty input is returned unchanged without searching.
            if (string.IsNullOrEmpty(featureId)) return featureId;
            foreach (var f in ALL_FEATURES)
            {
                // Case-insensitive ordinal match where the first hit wins, so "charttime" yields
                // "Time Chart".
                if (string.Equals(f.Id, featureId, StringComparison.OrdinalIgnoreCase))
                    return f.DisplayName;
            }
            // Unknown ids fall back to the id itself, so a non-empty input always gets a non-empty
            // label.
            return featureId;
        }

        public static List<FeatureDefinition> GetFeaturesByCategory(string category)
        {
            // A new list is built on each call, so callers can modify the result without touching
            // ALL_FEATURES.
            var result = new List<FeatureDefinition>();
            foreach (var f in ALL_FEATURES)
            {
                // The category comparison is case-sensitive and only ALL_FEATURES is scanned, so
                // "charts" or "Analysis" give an empty list rather than null.
                if (f.Category == category)
                    result.Add(f);
            }
            return result;
        }

        public static ApplicationDefinition GetApplicationDefinition(string appId)
        {
            foreach (var a in ALL_APPLICATIONS)
            {
                // Case-insensitive match on the application id; a null appId matches no entry.
                if (string.Equals(a.Id, appId, StringComparison.OrdinalIgnoreCase))
                    return a;
            }
            // An unknown id returns null, so callers must check the result before reading its
            // properties.
            return null;
        }

        public static string GetParentApplication(string featureId)
        {
             // The featureId argument is not read: every input, including null or a reporting or
             // analysis id, yields the acquisition application id.
             return FEATURE_DATA_ACQUISITION;
        }
    }

    /// <summary>
    /// Record of one feature id with its UI label and grouping; the setters are private and only
    /// the constructor assigns them.
    /// </summary>
    public class FeatureDefinition
    {
        public string Id { get; private set; }
        public string DisplayName { get; private set; }
        public string Category { get; private set; }

        public FeatureDefinition(string id, string displayName, string category)
        {
            Id = id;
            DisplayName = displayName;
            Category = category;
        }
    }

    /// <summary>
    /// Describes one application: id, label, description, a colour string such as "#245D71" and a
    /// developed flag, all get-only and fixed at construction.
    /// </summary>
    public class ApplicationDefinition
    {
        public string Id { get; }
        public string DisplayName { get; }
        public string Description { get; }
        public string Color { get; }
        public bool IsDeveloped { get; }

        public ApplicationDefinition(string id, string displayName, string description,
                                   string color, bool isDeveloped)
        {
            Id = id;
            DisplayName = displayName;
            Description = description;
            Color = color;
            IsDeveloped = isDeveloped;
        }
    }
}

/*
 * Holds the program's shared constants and small lookup helpers: integer-keyed label tables for
 * integration and function types, filter names and filter kinds, y-axis identifiers, numeric
 * validation ranges, chart refresh intervals, layout and acquisition defaults, display units and
 * virtual channel key names. The two tables map an integer key to a label and back. A lookup by an
 * unknown key returns a default label, while a lookup by an unknown label returns null. The filter
 * and axis checks compare strings exactly and case-sensitively, so callers must pass the labels as
 * they are defined here.
 */
using System.Collections.Generic;
using System.Linq;

namespace DataAcquisition.Constants
{
    public static class ApplicationConstants
    {
        /// <summary>
        /// Integer unit codes, distinct from the DisplayUnits strings of the same names, which hold
        /// the text shown for each unit.
        /// </summary>
        public const int RPM = 0;
        public const int HZ = 1;

        public const int DISTANCE = 60;

        // Constants de fichiers/chemins
        public const string BACKUP_TDMS_FILENAME = "WaveformBkp";
        public const string DEFAULT_RECORD_TDMS_FILE = "waveformRecordBkp";
        public const string APP_UPDATE_URL = "https://updates.example";

        // API de monitoring d'état serveur
        public const string MONITORING_API_URL = "https://monitoring.example";
        public const string SCICHART_LICENSE_KEY = "YOUR_SCICHART_LICENSE_KEY";

        // Prefixes pour clés de configuration
        public const string BALANCE_ANGLE_PREFIX = "T_";
        /// <summary>
        /// Unlike the balance-angle prefix above, this one equals the
        /// VirtualChannelTypes.BALANCE_ANGLE key followed by an underscore.
        /// </summary>
        public const string B_ANGLE_PREFIX = "BalanceAngle_";
        public const string SPEED_PREFIX = "Speed_";
        public const string FREQUENCY_PREFIX = "Frequency_";
        public const string SMAX_PREFIX = "SMax_";
        public const string POWER_METER_PREFIX = "";

        // TYPES D'INTÉGRATION CENTRALISÉS
        public static class IntegrationTypes
        {
            public const string NONE = "";
            public const string INTEGRATION = "Integration";
            public const string DT = "dt";
            public const string DT_SQUARED = "dt²";

            /// <summary>
            /// Keys 0 to 3 are the integer codes for the integration labels; Types exposes the same
            /// table read-only.
            /// </summary>
            private static readonly IReadOnlyDictionary<int, string> _types = new Dictionary<int, string>
            {
                { 0, NONE },
                { 1, INTEGRATION },
                { 2, DT },
                { 3, DT_SQUARED }
            };

            public static IReadOnlyDictionary<int, string> Types => _types;

            /// <summary>
            /// An unknown key falls back to NONE, exactly like key 0, so GetIntegrationType(7) and
            /// GetIntegrationType(0) return the same value and a caller cannot tell an invalid code
            /// from a valid one.
            /// </summary>
            public static string GetIntegrationType(int key) =>
                _types.TryGetValue(key, out var value) ? value : NONE;

            /// <summary>
            /// Linear reverse lookup with case-sensitive equality. The int? cast makes
            /// FirstOrDefault yield null instead of 0 when nothing matches, so GetKey("dt") gives 2
            /// but GetKey("DT") gives null.
            /// </summary>
            public static int? GetKey(string value) =>
                _types.Where(kvp => kvp.Value == value).Select(kvp => (int?)kvp.Key).FirstOrDefault();

            /// <summary>
            /// Builds a new read-only list of the labels on every access, in the dictionary's
            /// enumeration order.
            /// </summary>
            public static IReadOnlyList<string> AllTypes => _types.Values.ToList().AsReadOnly();
        }

        // TYPES UNIFIÉS POUR FONCTIONS + HARMONIQUES
        public static class FunctionTypes
        {
            // Basic Functions
            public const string MEAN = "Mean";
            public const string PEAK_TO_PEAK = "P-P";
            public const string MIN = "Min";
            public const string MAX = "Max";
            public const string RMS = "RMS";

            // Harmonic Functions
            public const string AMPLITUDE_1X = "1X";
            public const string PHASE_1X = "F1X";
            public const string AMPLITUDE_2X = "2X";
            public const string PHASE_2X = "F2X";

            /// <summary>
            /// Keys 0 to 4 are the basic statistics, and keys 5 to 8 are the harmonic amplitude and
            /// phase entries that IsHarmonicType recognises.
            /// </summary>
            private static readonly IReadOnlyDictionary<int, string> _types = new Dictionary<int, string>
            {
                { 0, MEAN },
                { 1, PEAK_TO_PEAK },
                { 2, MIN },
                { 3, MAX },
                { 4, RMS },
                { 5, AMPLITUDE_1X },
                { 6, PHASE_1X },
                { 7, AMPLITUDE_2X },
                { 8, PHASE_2X }
            };

            public static IReadOnlyDictionary<int, string> Types => _types;

            /// <summary>
            /// Unknown keys fall back to MEAN, so GetFunctionType(12) returns the same label as key
            /// 0.
            /// </summary>
            public static string GetFunctionType(int key) =>
                _types.TryGetValue(key, out var value) ? value : MEAN;

            /// <summary>
            /// Returns null for a label not in the table; the match is case-sensitive, so "rms"
            /// finds nothing while "RMS" gives 4.
            /// </summary>
            public static int? GetKey(string value) =>
                _types.Where(kvp => kvp.Value == value).Select(kvp => (int?)kvp.Key).FirstOrDefault();

            // Méthode pour vérifier si c'est une fonction harmonique
            public static bool IsHarmonicType(string functionType)
            {
                // Exact case-sensitive comparisons against the four entries with keys 5 to 8; null
                // or any other string gives false.
                return functionType == AMPLITUDE_1X ||
                       functionType == PHASE_1X ||
                       functionType == AMPLITUDE_2X ||
                       functionType == PHASE_2X;
            }

            // Méthode pour vérifier si c'est une phase
            public static bool IsPhaseType(string functionType)
            {
                // Every phase type is also a harmonic type, so a true result here implies
                // IsHarmonicType is true for the same input.
                return functionType == PHASE_1X || functionType == PHASE_2X;
            }

            public static IReadOnlyList<string> AllTypes => _types.Values.ToList().AsReadOnly();

            /// <summary>
            /// BasicTypes lists RMS second, while the dictionary gives it key 4, so an index into
            /// this array is not a function key.
            /// </summary>
            public static readonly string[] BasicTypes = { MEAN, RMS, PEAK_TO_PEAK, MIN, MAX };
            public static readonly string[] HarmonicTypes = { AMPLITUDE_1X, PHASE_1X, AMPLITUDE_2X, PHASE_2X };
        }

        // Constants de filtres
        public static class FilterConstants
        {
            public static class Names
            {
                public const string HANNING = "Hanning";
                public const string HAMMING = "Hamming";
                public const string TRIANGULAR = "Triangular";
                public const string BLACKMAN = "Blackman";
                public const string EXACT_BLACKMAN = "Exact Blackman";
                public const string BLACKMAN_HARRIS = "Blackman-Harris";
                public const string KAISER_BESSEL = "Kaiser-Bessel";
                public const string FLAT_TOP = "Flat Top";

                /// <summary>
                /// Fixed list of filter names that IsValidFilter compares against exactly.
                /// </summary>
                public static IReadOnlyList<string> AllNames { get; } = new[]
                {
                    HANNING, HAMMING, TRIANGULAR, BLACKMAN, EXACT_BLACKMAN,
                    BLACKMAN_HARRIS, KAISER_BESSEL, FLAT_TOP
                };
            }

            public static class Types
            {
                public const string LOWPASS = "Lowpass";
                public const string HIGHPASS = "Highpass";
                public const string BANDPASS = "Bandpass";
                public const string BANDSTOP = "Bandstop";

                public static IReadOnlyList<string> AllTypes { get; } = new[]
                {
                    LOWPASS, HIGHPASS, BANDPASS, BANDSTOP
                };
            }

            /// <summary>
            /// Both values must appear in their lists with exact case, so ("Hanning", "bandpass")
            /// is rejected even though each word is known.
            /// </summary>
            public static bool IsValidFilter(string filterName, string filterType) =>
                Names.AllNames.Contains(filterName) && Types.AllTypes.Contains(filterType);

            /// <summary>
            /// The default pair is drawn from both lists, so IsValidFilter accepts it.
            /// </summary>
            public static (string name, string type) GetDefaultFilter() =>
                (Names.HANNING, Types.BANDPASS);
        }

        // Constants de charts/axes
        public static class AxisConstants
        {
            public static IReadOnlyList<string> YAxes { get; } = new[]
            {
                "y1", "y2", "y3", "y4"
            };

            /// <summary>
            /// Case-sensitive membership test, so "Y1" is rejected.
            /// </summary>
            public static bool IsValidYAxis(string axis) =>
                YAxes.Contains(axis);

            /// <summary>
            /// Returns the first entry, "y1".
            /// </summary>
            public static string GetDefaultYAxis() => YAxes[0];
        }

        // Validation constants
        public static class Validation
        {
            /// <summary>
            /// Zero and negatives fail, and 100000 itself passes; NaN fails both comparisons and is
            /// rejected.
            /// </summary>
            public static bool IsValidFrequency(double frequency) =>
                frequency > 0 && frequency <= 100000;

            /// <summary>
            /// Accepts 1 to 200000 inclusive; the default sample rate of 2000 falls inside this
            /// range.
            /// </summary>
            public static bool IsValidSampleRate(int sampleRate) =>
                sampleRate > 0 && sampleRate <= 200000;

            /// <summary>
            /// Accepts 1 to 1000000 inclusive.
            /// </summary>
            public static bool IsValidBufferSize(int bufferSize) =>
                bufferSize > 0 && bufferSize <= 1000000;
        }

        // Constants pour fréquences de mise à jour
        public static class ChartUpdateIntervals
        {
            public const int TIME_CHART = 100;
            public const int ORBIT_CHART = 50;
            public const int FFT_CHART = 200;
            public const int TREND_CHART = 500;
            public const int POWER_METER = 1000;
        }

        // Default values centralisées
        public static class Defaults
        {
            public const int MAX_CHANNELS = 7;

            // Voies
            public const int SAMPLE_RATE = 2000;
            public const int SAMPLE_PER_CHANNEL = 2000;
            public const int BUFFER_SIZE = 2000;

            // BACKUP
            public const int BACKUP_FREQUENCY = 2000;

            // Filter
            public const int LOWER_FREQUENCY = 100;
            /// <summary>
            /// The default band keeps LOWER_FREQUENCY below UPPER_FREQUENCY, with FREQUENCY at 700
            /// lying between 100 and 1000.
            /// </summary>
            public const int UPPER_FREQUENCY = 1000;
            public const int FREQUENCY = 700;
            public const int ORDER = 4;

            // Position et dimensions
            public const double MIN_WIDTH = 400.0;
            /// <summary>
            /// Together with MIN_WIDTH, these minimums are met by the default WIDTH and HEIGHT of
            /// 400 and 200.
            /// </summary>
            public const double MIN_HEIGHT = 100.0;
            public const double CHART_PADDING = 0.0;
            public const double X_POSITION = 0.0;
            public const double Y_POSITION = 0.0;
            public const double WIDTH = 400.0;
            public const double HEIGHT = 200.0;
            public const int ZINDEX = 0;

            // SMax Popup Defaults
            public const int SMAX_ROW_COUNT = 9;
        }

        public static class DisplayUnits
        {
            public const string DEGREES = "";
            public const string RPM = "RPM";
            public const string HZ = "Hz";
            public const string VOLTS = "Volt";
        }

        // Types de voies virtuelles - Cohérence des clés de sauvegarde
        public static class VirtualChannelTypes
        {
            /// <summary>
            /// Speed, Frequency, BalanceAngle and SMax equal SPEED_PREFIX, FREQUENCY_PREFIX,
            /// B_ANGLE_PREFIX and SMAX_PREFIX without the trailing underscore.
            /// </summary>
            public const string SPEED = "Speed";
            public const string FREQUENCY = "Frequency";
            public const string BALANCE_ANGLE = "BalanceAngle";
            public const string SMAX = "SMax";
            public const string POWER_METER = "PowerMeter";
        }
    }
}

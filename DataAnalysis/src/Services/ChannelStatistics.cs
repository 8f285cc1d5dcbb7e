/*
 * Holds summary statistics for one channel over a time range and turns them into display text. The
 * numbers are assigned through plain setters. Each text property formats its value again on every
 * read, showing a dash for NaN. CrestFactor is computed from Min, Max and Rms whenever it is read.
 */
using System;

namespace DataAnalysis.Services
{
    public class ChannelStatistics
    {
        public string   ChannelName  { get; set; }
        public string   GroupName    { get; set; }
        public string   Unit         { get; set; }
        public int      SampleCount  { get; set; }
        public double   Min          { get; set; }
        public double   Max          { get; set; }
        public double   Mean         { get; set; }
        public double   Rms          { get; set; }
        public double   PeakToPeak   { get; set; }
        public double   StdDev       { get; set; }
        public DateTime RangeStart   { get; set; }
        public DateTime RangeEnd     { get; set; }
        public TimeSpan Duration     { get; set; }

        // Formatted helpers for display
        public string MinText        { get { return FormatValue(Min); } }
        public string MaxText        { get { return FormatValue(Max); } }
        public string MeanText       { get { return FormatValue(Mean); } }
        public string RmsText        { get { return FormatValue(Rms); } }
        public string PeakToPeakText { get { return FormatValue(PeakToPeak); } }
        public string StdDevText     { get { return FormatValue(StdDev); } }

        /// <summary>
        /// Crest factor: ratio of peak to RMS (|peak| / RMS).
        /// NaN when RMS is zero or undefined.
        /// </summary>
        public double CrestFactor
        {
            get
            {
                if (double.IsNaN(Rms) || Rms == 0) return double.NaN;
                // The peak is the larger magnitude of the two extremes, so a negative minimum can
                // dominate. Example: Min = -3, Max = 2, Rms = 1.5 gives peak 3 and a crest factor
                // of 2.
                var peak = Math.Max(Math.Abs(Min), Math.Abs(Max));
                return peak / Rms;
            }
        }

        public string CrestFactorText { get { return FormatValue(CrestFactor); } }

        public string DurationText
        {
            get
            {
                // A zero duration is shown as a dash, not as "0.000 s".
                if (Duration == TimeSpan.Zero) return "—";
                // Example: a duration of 1.5 seconds reads "1.500 s".
                return Duration.TotalSeconds.ToString("F3") + " s";
            }
        }

        private string FormatValue(double v)
        {
            // NaN is what CrestFactor returns when Rms is zero or NaN, so that case also shows as
            // a dash.
            if (double.IsNaN(v)) return "—";
            // G6 keeps six significant digits, so 3.14159265 becomes "3.14159".
            return v.ToString("G6");
        }
    }
}

/*
 * Computes summary statistics over a channel's loaded values, either all of them or only those
 * whose timestamps fall in a time range, and writes the results to CSV. ComputeStatistics and
 * ComputeStatisticsForRange each choose a start index, a count and a time span, then pass them to
 * BuildStatistics, which does the arithmetic in two passes over the values. For a time range, two
 * binary searches over the timestamps, which must be sorted ascending, turn the requested span
 * into the first and last indices inside it. The batch methods call the per-channel methods, log
 * any channel that throws and leave it out, so the returned list can be shorter than the input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using DataAcquisition.Helpers;

namespace DataAnalysis.Services
{
    /// <summary>
    /// Computes RMS / Peak / Mean / Min / Max / PeakToPeak / StdDev for a channel
    /// either over its full loaded data array or over a timestamp sub-range.
    /// </summary>
    public class StatisticsService : IStatisticsService
    {
        /// <summary>
        /// The span comes from the first and last timestamps when there are any. Otherwise it is
        /// derived from the sample rate, and with neither, start equals end and the duration is
        /// zero.
        /// </summary>
        public ChannelStatistics ComputeStatistics(TdmsChannelData channelData)
        {
            if (channelData == null) throw new ArgumentNullException("channelData");

            var values = channelData.Values;
            int n = (values != null) ? values.Length : 0;

            var rangeStart = channelData.StartTime;
            var rangeEnd = channelData.StartTime;
            if (channelData.Timestamps != null && channelData.Timestamps.Length > 0)
            {
                rangeStart = channelData.Timestamps[0];
                rangeEnd = channelData.Timestamps[channelData.Timestamps.Length - 1];
            }
            else if (n > 0 && channelData.SampleRate > 0)
            {
                // n samples cover n - 1 intervals: 1001 values at 100 Hz give (1001 - 1) / 100 =
                // 10 s after StartTime.
                rangeEnd = rangeStart.AddSeconds((n - 1) / channelData.SampleRate);
            }

            return BuildStatistics(channelData.ChannelInfo, values, 0, n, rangeStart, rangeEnd);
        }

        /// <summary>
        /// Without timestamps or values the range cannot be located, so all values are summarised
        /// under the requested span. Otherwise the reported span is narrowed to the timestamps of
        /// the first and last samples actually included, not the requested bounds.
        /// </summary>
        public ChannelStatistics ComputeStatisticsForRange(TdmsChannelData channelData,
                                                          DateTime rangeStart,
                                                          DateTime rangeEnd)
        {
            if (channelData == null) throw new ArgumentNullException("channelData");

            var values = channelData.Values;
            int n = (values != null) ? values.Length : 0;

            if (channelData.Timestamps == null || channelData.Timestamps.Length == 0 || n == 0)
            {
                return BuildStatistics(channelData.ChannelInfo, values, 0, n, rangeStart, rangeEnd);
            }

            int firstIdx = FindFirstIndex(channelData.Timestamps, rangeStart);
            int lastIdx = FindLastIndex(channelData.Timestamps, rangeEnd);

            // With timestamps at 0, 1, 2 and 3 s, a range of 1.5 to 2.5 s gives firstIdx 2 and
            // lastIdx 2, which is one sample. A range of 5 to 6 s gives firstIdx 4 (the array
            // length) and lastIdx 3, so the result is empty with NaN fields.
            if (firstIdx > lastIdx || firstIdx >= n)
            {
                return BuildStatistics(channelData.ChannelInfo, values, 0, 0, rangeStart, rangeEnd);
            }

            int count = lastIdx - firstIdx + 1;

            return BuildStatistics(
                channelData.ChannelInfo,
                values,
                firstIdx,
                count,
                channelData.Timestamps[firstIdx],
                channelData.Timestamps[lastIdx]);
        }

        /// <summary>
        /// A channel whose computation throws, such as a null entry raising ArgumentNullException,
        /// is logged and skipped. The other channels keep their input order.
        /// </summary>
        public List<ChannelStatistics> ComputeAllChannels(
            System.Collections.Generic.IEnumerable<TdmsChannelData> channels)
        {
            if (channels == null) throw new ArgumentNullException("channels");

            var result = new List<ChannelStatistics>();
            foreach (var ch in channels)
            {
                try
                {
                    result.Add(ComputeStatistics(ch));
                }
                catch (Exception ex)
                {
                    DebugHelper.LogException("StatisticsService", ex, "ComputeAllChannels");
                }
            }
            return result;
        }

        /// <summary>
        /// The same range is applied to every channel, and each is handled as in
        /// ComputeStatisticsForRange, with failures logged and skipped.
        /// </summary>
        public List<ChannelStatistics> ComputeAllChannelsForRange(
            System.Collections.Generic.IEnumerable<TdmsChannelData> channels,
            DateTime rangeStart,
            DateTime rangeEnd)
        {
            if (channels == null) throw new ArgumentNullException("channels");

            var result = new List<ChannelStatistics>();
            foreach (var ch in channels)
            {
                try
                {
                    result.Add(ComputeStatisticsForRange(ch, rangeStart, rangeEnd));
                }
                catch (Exception ex)
                {
                    DebugHelper.LogException("StatisticsService", ex, "ComputeAllChannelsForRange");
                }
            }
            return result;
        }

        /// <summary>
        /// Any existing file is overwritten (append is false), and the text is UTF-8 with a
        /// byte-order mark. Exceptions are logged and then rethrown, so the caller still sees the
        /// failure.
        /// </summary>
        public void ExportToCsv(System.Collections.Generic.IEnumerable<ChannelStatistics> stats,
                                string filePath)
        {
            if (stats == null) throw new ArgumentNullException("stats");
            if (filePath == null) throw new ArgumentNullException("filePath");

            try
            {
                using (var writer = new StreamWriter(filePath, false, new UTF8Encoding(true)))
                {
                    writer.WriteLine(
                        "Channel,Group,Unit,Samples,Min,Max,Mean,RMS,Peak-to-Peak,StdDev,RangeStart,RangeEnd,Duration");

                    foreach (var s in stats)
                    {
                        var sb = new StringBuilder();
                        AppendCsvField(sb, s.ChannelName);   sb.Append(',');
                        AppendCsvField(sb, s.GroupName);     sb.Append(',');
                        AppendCsvField(sb, s.Unit);          sb.Append(',');
                        sb.Append(s.SampleCount);            sb.Append(',');
                        sb.Append(FormatCsvDouble(s.Min));   sb.Append(',');
                        sb.Append(FormatCsvDouble(s.Max));   sb.Append(',');
                        sb.Append(FormatCsvDouble(s.Mean));  sb.Append(',');
                        sb.Append(FormatCsvDouble(s.Rms));   sb.Append(',');
                        sb.Append(FormatCsvDouble(s.PeakToPeak)); sb.Append(',');
                        sb.Append(FormatCsvDouble(s.StdDev));     sb.Append(',');
                        // Sub-second parts of the range bounds are not written; the Duration
                        // column carries the span.
                        sb.Append(s.RangeStart.ToString("yyyy-MM-dd HH:mm:ss")); sb.Append(',');
                        sb.Append(s.RangeEnd.ToString("yyyy-MM-dd HH:mm:ss"));   sb.Append(',');
                        sb.Append(FormatDuration(s.Duration));

                        writer.WriteLine(sb.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogException("StatisticsService", ex, "ExportToCsv");
                throw;
            }
        }

        /// <summary>
        /// Duration is clamped to zero when the end is not after the start. For values {1, 2, 3,
        /// 6}, the sum is 12, the mean is 3 and the squares sum to 50, so RMS = sqrt(12.5) ≈ 3.536.
        /// The squared deviations sum to 4 + 1 + 0 + 9 = 14, so StdDev = sqrt(3.5) ≈ 1.871, with
        /// min 1, max 6 and peak-to-peak 5.
        /// </summary>
        private static ChannelStatistics BuildStatistics(
            TdmsChannelInfo info,
            double[] values,
            int offset,
            int count,
            DateTime rangeStart,
            DateTime rangeEnd)
        {
            var stat = new ChannelStatistics
            {
                ChannelName = info?.ChannelName ?? string.Empty,
                GroupName   = info?.GroupName   ?? string.Empty,
                Unit        = info?.Unit        ?? string.Empty,
                RangeStart  = rangeStart,
                RangeEnd    = rangeEnd,
                Duration    = (rangeEnd > rangeStart) ? (rangeEnd - rangeStart) : TimeSpan.Zero
            };

            // Empty input yields NaN rather than zero, so ExportToCsv writes these fields as blank
            // cells.
            if (count <= 0 || values == null || values.Length == 0)
            {
                stat.SampleCount = 0;
                stat.Min = double.NaN;
                stat.Max = double.NaN;
                stat.Mean = double.NaN;
                stat.Rms = double.NaN;
                stat.PeakToPeak = double.NaN;
                stat.StdDev = double.NaN;
                return stat;
            }

            // The end is clamped to the array, so SampleCount reports how many values were
            // actually read, which can be fewer than requested.
            int end = offset + count;
            if (end > values.Length)
            {
                end = values.Length;
            }

            // Callers keep offset below values.Length, so actual is at least one and the divisions
            // below are never by zero.
            int actual = end - offset;

            // Min and max start at the window's first value, so no sentinel is needed.
            double min = values[offset];
            double max = values[offset];
            double sum = 0;
            double sumSq = 0;

            for (int i = offset; i < end; i++)
            {
                double v = values[i];
                if (v < min) min = v;
                if (v > max) max = v;
                sum += v;
                sumSq += v * v;
            }

            double mean = sum / actual;
            double meanSq = sumSq / actual;
            double rms = Math.Sqrt(meanSq);

            // Taking deviations from the already known mean in a second pass avoids subtracting
            // two large, nearly equal sums.
            double sumSqDev = 0;
            for (int i = offset; i < end; i++)
            {
                double diff = values[i] - mean;
                sumSqDev += diff * diff;
            }
            // This divides by the sample count, not count - 1, so a single sample gives a standard
            // deviation of 0.
            double stdDev = Math.Sqrt(sumSqDev / actual);

            stat.SampleCount = actual;
            stat.Min = min;
            stat.Max = max;
            stat.Mean = mean;
            stat.Rms = rms;
            stat.PeakToPeak = max - min;
            stat.StdDev = stdDev;

            return stat;
        }

        /// <summary>
        /// Returns the first index whose timestamp is at or after the target, or the array length
        /// when none is. For [0, 1, 2, 3] s and a target of 1.5 s, it returns 2.
        /// </summary>
        private static int FindFirstIndex(DateTime[] timestamps, DateTime target)
        {
            int lo = 0;
            int hi = timestamps.Length - 1;
            int result = timestamps.Length;

            while (lo <= hi)
            {
                // Computing mid from the difference keeps lo + hi from overflowing an int.
                int mid = lo + ((hi - lo) / 2);
                if (timestamps[mid] >= target)
                {
                    result = mid;
                    hi = mid - 1;
                }
                else
                {
                    lo = mid + 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the last index whose timestamp is at or before the target, or -1 when none is.
        /// For [0, 1, 2, 3] s and a target of 2.5 s, it returns 2.
        /// </summary>
        private static int FindLastIndex(DateTime[] timestamps, DateTime target)
        {
            int lo = 0;
            int hi = timestamps.Length - 1;
            int result = -1;

            while (lo <= hi)
            {
                int mid = lo + ((hi - lo) / 2);
                if (timestamps[mid] <= target)
                {
                    result = mid;
                    lo = mid + 1;
                }
                else
                {
                    hi = mid - 1;
                }
            }
            return result;
        }

        private static string FormatCsvDouble(double v)
        {
            // G6 keeps six significant digits, for example 0.123456789 becomes 0.123457. The
            // invariant culture keeps the decimal point, so no culture's comma splits a field.
            return double.IsNaN(v) ? "" : v.ToString("G6", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Hours are not wrapped at 24: 1 day 2 h 3 min 4 s gives "26:03:04". Fractional seconds
        /// are dropped.
        /// </summary>
        private static string FormatDuration(TimeSpan ts)
        {
            int totalHours = (int)ts.TotalHours;
            return totalHours + ":" + ts.Minutes.ToString("D2") + ":" + ts.Seconds.ToString("D2");
        }

        /// <summary>
        /// A null or empty value writes nothing, leaving an empty cell. A value containing a comma,
        /// quote or newline is wrapped in quotes with its inner quotes doubled, so He said "hi"
        /// becomes "He said ""hi""".
        /// </summary>
        private static void AppendCsvField(StringBuilder sb, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            bool needsQuoting = value.IndexOf(',') >= 0
                             || value.IndexOf('"') >= 0
                             || value.IndexOf('\n') >= 0;

            if (needsQuoting)
            {
                sb.Append('"')
                  .Append(value.Replace("\"", "\"\""))
                  .Append('"');
            }
            else
            {
                sb.Append(value);
            }
        }
    }
}

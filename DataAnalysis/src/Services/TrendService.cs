/*
 * Turns a channel's values into a trend series, giving one RMS, mean or peak value per sliding
 * window, optionally limited to a timestamp range, and thins the series to at most 2000 points.
 * ComputeTrend maps the range to indices with lower- and upper-bound binary searches. It steps a
 * window by half its length so neighbouring windows overlap, and stamps each point at the window's
 * middle. ComputeMetric does the per-window arithmetic, and Downsample keeps evenly spaced points
 * of the raw series.
 */
using System;
using System.Collections.Generic;
using DataAcquisition.Helpers;

namespace DataAnalysis.Services
{
    public class TrendResult
    {
        public DateTime Timestamp { get; set; }
        public double Value { get; set; }
        public string ChannelName { get; set; }
    }

    public class TrendService : ITrendService
    {
        /// <summary>
        /// The upper limit on the number of points ComputeTrend returns.
        /// </summary>
        private const int MaxOutputPoints = 2000;

        /// <summary>
        /// The range is applied only when there is exactly one timestamp per value; otherwise the
        /// whole array is used. An empty channel or a range with no samples yields an empty list,
        /// and a window larger than the range is shrunk to fit.
        /// </summary>
        public IList<TrendResult> ComputeTrend(TdmsChannelData channel,
                                               TrendMetric metric,
                                               int windowSizeSamples,
                                               DateTime? rangeStart,
                                               DateTime? rangeEnd)
        {
            if (channel == null) throw new ArgumentNullException("channel");
            if (windowSizeSamples < 1)
            {
                throw new ArgumentOutOfRangeException("windowSizeSamples", "Window size must be >= 1.");
            }

            var values = channel.Values;
            var timestamps = channel.Timestamps;
            int n = (values != null) ? values.Length : 0;

            if (n == 0)
            {
                return new List<TrendResult>();
            }

            int startIdx = 0;
            int endIdx = n - 1;

            if (timestamps != null && timestamps.Length == n)
            {
                if (rangeStart.HasValue)
                {
                    startIdx = FindFirstIndex(timestamps, rangeStart.Value);
                }
                if (rangeEnd.HasValue)
                {
                    endIdx = FindLastIndex(timestamps, rangeEnd.Value);
                }
            }

            if (startIdx > endIdx || startIdx >= n)
            {
                return new List<TrendResult>();
            }

            int rawLen = endIdx - startIdx + 1;
            int window = windowSizeSamples;
            if (window > rawLen) window = rawLen;
            // For 10 samples and a window of 4, the step is 2, so windows start at 0, 2, 4 and 6;
            // a start of 8 would end past index 9. Samples after the last full window are not
            // covered. The minimum step of 1 lets a window of 1 advance one sample at a time.
            int halfWindow = window / 2;
            if (halfWindow < 1) halfWindow = 1;

            var raw = new List<TrendResult>();

            for (int windowStart = startIdx; windowStart + window - 1 <= endIdx; windowStart += halfWindow)
            {
                int windowEnd = windowStart + window - 1;

                double metricValue = ComputeMetric(values, windowStart, window, metric);

                DateTime ts;
                if (timestamps != null && timestamps.Length == n)
                {
                    // Halving each tick count before adding gives the window's midpoint: 10:00:00
                    // and 10:00:02 give 10:00:01.
                    long midTicks = (timestamps[windowStart].Ticks / 2) + (timestamps[windowEnd].Ticks / 2);
                    ts = new DateTime(midTicks);
                }
                else
                {
                    // Without usable timestamps, the time is StartTime + (windowStart + window /
                    // 2) / rate, with the rate taken as 1 Hz when unknown. A window starting at
                    // 100 with length 50 at 1000 Hz lands at 125 / 1000 = 0.125 s.
                    double sampleRate = (channel.SampleRate > 0) ? channel.SampleRate : 1.0;
                    int centerOffset = windowStart + (window / 2);
                    ts = channel.StartTime.AddSeconds(centerOffset / sampleRate);
                }

                raw.Add(new TrendResult
                {
                    Timestamp = ts,
                    Value = metricValue,
                    ChannelName = channel.ChannelInfo?.ChannelName ?? string.Empty
                });
            }

            return Downsample(raw);
        }

        /// <summary>
        /// The caller guarantees count is at least 1, so the divisions are safe. Peak is the
        /// largest absolute value, so {-5, 3} gives 5.
        /// </summary>
        private static double ComputeMetric(double[] values, int offset, int count, TrendMetric metric)
        {
            int end = offset + count;

            switch (metric)
            {
                case TrendMetric.Rms:
                {
                    double sum = 0;
                    for (int i = offset; i < end; i++)
                        sum += values[i] * values[i];
                    return Math.Sqrt(sum / count);
                }

                case TrendMetric.Mean:
                {
                    double sum = 0;
                    for (int i = offset; i < end; i++)
                        sum += values[i];
                    return sum / count;
                }

                case TrendMetric.Peak:
                {
                    double maxAbs = 0;
                    for (int i = offset; i < end; i++)
                    {
                        double abs = Math.Abs(values[i]);
                        if (abs > maxAbs) maxAbs = abs;
                    }
                    return maxAbs;
                }

                default:
                    throw new ArgumentOutOfRangeException("metric", metric, null);
            }
        }

        private static IList<TrendResult> Downsample(List<TrendResult> raw)
        {
            if (raw.Count <= MaxOutputPoints)
            {
                return raw;
            }

            var result = new List<TrendResult>(MaxOutputPoints);
            // For 5000 raw points the ratio is 4999 / 1999 ≈ 2.5008. Index 0 maps to 0 and index
            // 1999 to 4999, so the first and last points are always kept.
            double ratio = (double)(raw.Count - 1) / (MaxOutputPoints - 1);

            for (int i = 0; i < MaxOutputPoints; i++)
            {
                int srcIdx = (int)Math.Round(i * ratio);
                if (srcIdx >= raw.Count) srcIdx = raw.Count - 1;
                result.Add(raw[srcIdx]);
            }

            return result;
        }

        /// <summary>
        /// Lower bound over ascending timestamps: the first index at or after the target, or the
        /// length when none is.
        /// </summary>
        private static int FindFirstIndex(DateTime[] timestamps, DateTime target)
        {
            int lo = 0;
            int hi = timestamps.Length - 1;
            int result = timestamps.Length;

            while (lo <= hi)
            {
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
        /// Upper bound over ascending timestamps: the last index at or before the target, or -1
        /// when none is.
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
    }
}

/*
 * Turns a channel's samples into a list of frequency and amplitude points. ComputeFFT drives the
 * pipeline. FilterToRange cuts out the requested time span as new arrays, and EstimateSampleRate
 * derives the rate from the timestamps. ApplyWindow then tapers the samples in place and returns
 * the coefficient sum used for amplitude scaling. The samples are zero-padded to a power of two
 * for ComputeCooleyTukey, and Downsample thins the scaled bins to at most MaxOutputPoints. No
 * state is kept between calls.
 */
using System;
using System.Collections.Generic;

namespace DataAnalysis.Services
{
    /// <summary>
    /// Computes a single-sided amplitude spectrum for the active timeline range using an
    /// iterative Cooley-Tukey radix-2 Fast Fourier Transform.
    /// </summary>
    public class FftService : IFftService
    {
        private const int MaxOutputPoints = 500;

        /// <summary>
        /// Reads samples and timestamps from the TDMS channel, optionally slices them
        /// to the provided time range, and computes the single-sided amplitude spectrum.
        /// Returns an empty list if less than 4 samples remain after slicing.
        /// </summary>
        public IList<FftResult> ComputeFFT(
            TdmsChannelData channel,
            DateTime? rangeStart,
            DateTime? rangeEnd,
            FftWindowType windowType)
        {
            if (channel == null)
                throw new ArgumentNullException("channel");

            if (channel.Values == null || channel.Values.Length == 0
                || channel.Timestamps == null || channel.Timestamps.Length == 0)
                return new List<FftResult>();

            double[] values;
            DateTime[] timestamps;
            FilterToRange(channel, rangeStart, rangeEnd, out values, out timestamps);

            int n = values.Length;
            if (n < 4)
                return new List<FftResult>();

            double fs = EstimateSampleRate(timestamps, channel.SampleRate);
            // A non-positive rate means neither the timestamps nor the declared rate gave a usable
            // value.
            if (fs <= 0)
                return new List<FftResult>();

            // values is a copy made by FilterToRange, so windowing it in place leaves
            // channel.Values unchanged.
            double cgSum = ApplyWindow(values, windowType);

            // Example: 1000 samples give an fftSize of 1024. The padded tail stays zero in both
            // real and imag.
            int fftSize = NextPowerOf2(n);
            double[] real = new double[fftSize];
            double[] imag = new double[fftSize];

            for (int i = 0; i < n; i++)
                real[i] = values[i];

            ComputeCooleyTukey(real, imag, fftSize);

            // Bins 1 through fftSize/2 are reported: bin 0, the mean, is skipped, and the top bin
            // is the Nyquist frequency. With fs = 1000 Hz and fftSize 1024, bin k sits at k ×
            // 0.977 Hz and bin 512 at 500 Hz.
            int bins = fftSize / 2;
            string channelName = channel.ChannelInfo != null
                ? channel.ChannelInfo.DisplayName
                : string.Empty;

            var raw = new List<FftResult>(bins);
            for (int k = 1; k <= bins; k++)
            {
                double mag = Math.Sqrt(real[k] * real[k] + imag[k] * imag[k]);
                // Every bin except the Nyquist bin is doubled to fold in its mirrored half. The
                // divisor is the window sum over the n real samples, not fftSize. Example: with a
                // rectangular window, n equal to fftSize and a sine of amplitude A exactly on a
                // bin, mag = A·n/2, so the amplitude is 2·(A·n/2)/n = A.
                double amplitude = (k < bins ? 2.0 : 1.0) * mag / cgSum;
                double freqHz = k * fs / fftSize;

                raw.Add(new FftResult
                {
                    FrequencyHz = freqHz,
                    Amplitude = amplitude,
                    ChannelName = channelName
                });
            }

            return Downsample(raw, MaxOutputPoints);
        }

        /// <summary>
        /// Slices the channel data to the [rangeStart, rangeEnd] window.
        /// Null boundaries mean no limit on that side.
        /// </summary>
        private static void FilterToRange(
            TdmsChannelData channel,
            DateTime? rangeStart,
            DateTime? rangeEnd,
            out double[] samples,
            out DateTime[] timestamps)
        {
            double[] allValues = channel.Values;
            DateTime[] allTimestamps = channel.Timestamps;
            int total = Math.Min(allValues.Length, allTimestamps.Length);

            if (!rangeStart.HasValue && !rangeEnd.HasValue)
            {
                // Clone gives ComputeFFT its own sample array to window in place. Timestamps are
                // never modified afterwards, so they are shared rather than copied.
                samples = (double[])allValues.Clone();
                timestamps = allTimestamps;
                return;
            }

            // A missing bound becomes the extreme DateTime value, so that side never excludes a
            // sample.
            DateTime start = rangeStart.HasValue ? rangeStart.Value : DateTime.MinValue;
            DateTime end = rangeEnd.HasValue ? rangeEnd.Value : DateTime.MaxValue;

            int firstIdx = -1;
            int lastIdx = -1;

            // Every index present in both arrays is visited. The result is the contiguous span
            // from the first in-range index to the last, inclusive.
            for (int i = 0; i < total; i++)
            {
                if (allTimestamps[i] >= start && allTimestamps[i] <= end)
                {
                    if (firstIdx < 0) firstIdx = i;
                    lastIdx = i;
                }
            }

            // If no timestamp falls inside the range, the arrays are empty, and ComputeFFT turns
            // that into an empty list.
            if (firstIdx < 0)
            {
                samples = new double[0];
                timestamps = new DateTime[0];
                return;
            }

            int count = lastIdx - firstIdx + 1;
            samples = new double[count];
            timestamps = new DateTime[count];
            Array.Copy(allValues, firstIdx, samples, 0, count);
            Array.Copy(allTimestamps, firstIdx, timestamps, 0, count);
        }

        /// <summary>
        /// Estimates the actual sample rate from timestamps, falling back to the
        /// channel's declared rate if there are fewer than 2 timestamps.
        /// </summary>
        private static double EstimateSampleRate(DateTime[] timestamps, double fallback)
        {
            if (timestamps == null || timestamps.Length < 2)
                return fallback > 0 ? fallback : 0;

            double totalSeconds = (timestamps[timestamps.Length - 1] - timestamps[0]).TotalSeconds;
            // A first and last timestamp that are equal or reversed fall back to the declared
            // rate. A non-positive declared rate yields 0.
            if (totalSeconds <= 0)
                return fallback > 0 ? fallback : 0;

            // Example: 1001 timestamps spanning 1.0 s give 1000 / 1.0 = 1000 Hz.
            return (timestamps.Length - 1) / totalSeconds;
        }

        /// <summary>
        /// Applies a window function in-place to the sample array and returns the
        /// sum of the window coefficients (used as the coherent gain denominator).
        /// </summary>
        private static double ApplyWindow(double[] samples, FftWindowType windowType)
        {
            int n = samples.Length;
            // A rectangular window multiplies every sample by 1, so the samples are left as they
            // are and the coefficient sum is simply n.
            if (windowType == FftWindowType.Rectangular || n <= 1)
                return n;

            double cgSum = 0;
            for (int i = 0; i < n; i++)
            {
                // The angle divides by n, not n − 1, which gives the periodic form of each window.
                // For Hann with n = 4 the weights are 0, 0.5, 1, 0.5, and the returned sum is 2.
                double angle = 2.0 * Math.PI * i / n;
                double w;
                switch (windowType)
                {
                    case FftWindowType.Hann:
                        w = 0.5 * (1.0 - Math.Cos(angle));
                        break;
                    case FftWindowType.Hamming:
                        w = 0.54 - 0.46 * Math.Cos(angle);
                        break;
                    case FftWindowType.Blackman:
                        w = 0.42 - 0.5 * Math.Cos(angle) + 0.08 * Math.Cos(2.0 * angle);
                        break;
                    default:
                        w = 1.0;
                        break;
                }
                samples[i] *= w;
                cgSum += w;
            }
            return cgSum;
        }

        /// <summary>
        /// Iterative Cooley-Tukey in-place decimation-in-time radix-2 FFT.
        /// N must be a power of 2.
        /// </summary>
        private static void ComputeCooleyTukey(double[] re, double[] im, int n)
        {
            // Bit-reversal permutation (in-place).
            int j = 0;
            // j holds the bit-reversed value of i. It is advanced by adding one from the top bit
            // downward: set bits are cleared until a clear bit is found, and that bit is then set.
            // For n = 8, i = 1 gives j = 4 and i = 3 gives j = 6.
            for (int i = 1; i < n; i++)
            {
                int bit = n >> 1;
                while ((j & bit) != 0)
                {
                    j ^= bit;
                    bit >>= 1;
                }
                j ^= bit;

                // Swapping only when i < j exchanges each pair once; swapping again at the
                // mirrored index would undo the first swap.
                if (i < j)
                {
                    double tmp = re[i]; re[i] = re[j]; re[j] = tmp;
                    tmp = im[i]; im[i] = im[j]; im[j] = tmp;
                }
            }

            // Each pass merges transforms of size len/2 into transforms of size len. After log2(n)
            // passes the arrays hold the full transform.
            for (int len = 2; len <= n; len <<= 1)
            {
                // The negative angle selects the forward transform. w is the rotation between
                // successive twiddle factors within this pass.
                double ang = -2.0 * Math.PI / len;
                double wR = Math.Cos(ang);
                double wI = Math.Sin(ang);

                for (int i = 0; i < n; i += len)
                {
                    double curR = 1.0;
                    double curI = 0.0;

                    for (int k = 0; k < len / 2; k++)
                    {
                        int a = i + k;
                        int b = i + k + len / 2;

                        double uR = re[a], uI = im[a];
                        double vR = re[b] * curR - im[b] * curI;
                        double vI = re[b] * curI + im[b] * curR;

                        re[a] = uR + vR; im[a] = uI + vI;
                        re[b] = uR - vR; im[b] = uI - vI;

                        // cur is rotated by w through complex multiplication, so Cos and Sin are
                        // not called for every k. newCurR keeps the old curR available for the
                        // imaginary update.
                        double newCurR = curR * wR - curI * wI;
                        curI = curR * wI + curI * wR;
                        curR = newCurR;
                    }
                }
            }
        }

        private static int NextPowerOf2(int n)
        {
            // Examples: 1000 gives 1024, 1024 stays 1024, and 0 or 1 gives 1.
            if (n <= 1) return 1;
            int result = 1;
            while (result < n) result <<= 1;
            return result;
        }

        /// <summary>
        /// Uniform sampling: picks maxPoints evenly spaced items from source.
        /// </summary>
        private static IList<FftResult> Downsample(IList<FftResult> source, int maxPoints)
        {
            // A short enough list is returned as the same instance.
            if (source.Count <= maxPoints)
                return source;

            var result = new List<FftResult>(maxPoints);
            // The step spreads the picks over the whole list, so the first and last items are
            // kept. With 512 bins and 500 points, step = 511 / 499 ≈ 1.024, and i = 499 maps to
            // index 511.
            double step = (double)(source.Count - 1) / (maxPoints - 1);
            for (int i = 0; i < maxPoints; i++)
            {
                int idx = (int)Math.Round(i * step);
                if (idx >= source.Count) idx = source.Count - 1;
                result.Add(source[idx]);
            }
            return result;
        }
    }
}

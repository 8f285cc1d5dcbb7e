/*
 * Computes a short-time spectrogram: the samples are cut into overlapping frames of fftSize,
 * spaced hopSize apart. Each kept frame is windowed, transformed with a radix-2 FFT and converted
 * to single-sided amplitudes in dB. The frame count and bin count are first reduced by integer
 * skip factors so the output stays within MaxTimeSteps by MaxFreqBins. The sample rate is taken
 * from the timestamps before the stored rate. Every degenerate input yields an empty result rather
 * than an exception, apart from a null channel.
 */
using System;
using DataAnalysis.Models;

namespace DataAnalysis.Services
{
    /// <summary>Spectrogram result container.</summary>
    public class SpectrogramResult
    {
        public double[] TimeAxis;    // seconds, length = numTimeSteps
        public double[] FreqAxis;    // Hz, length = numFreqBins
        /// <summary>
        /// The 1e-10 offset added before the logarithm puts a floor of -200 dB on silent bins.
        /// </summary>
        public double[,] Amplitudes; // dB magnitude, [timeStep, freqBin]
    }

    /// <summary>
    /// Computes STFT spectrogram from TDMS channel data.
    /// Uses Cooley-Tukey radix-2 FFT with configurable window sizing.
    /// </summary>
    public class SpectrogramService : ISpectrogramService
    {
        /// <summary>
        /// These limits cap the output at 200 time rows and 256 frequency columns.
        /// </summary>
        private const int MaxTimeSteps = 200;
        private const int MaxFreqBins = 256;

        /// <summary>
        /// fftSize must be a power of two for the FFT, and hopSize must be positive for the frame
        /// loops to advance.
        /// </summary>
        public SpectrogramResult Compute(TdmsChannelData channel, int fftSize,
            int hopSize, FftWindowType windowType)
        {
            if (channel == null) throw new ArgumentNullException(nameof(channel));

            if (channel.Values == null || channel.Values.Length == 0 ||
                channel.Timestamps == null || channel.Timestamps.Length == 0)
                return EmptyResult();

            double[] samples = channel.Values;
            DateTime[] timestamps = channel.Timestamps;
            // Using the shorter of the two arrays keeps indexing in range when the values and
            // timestamps differ in length.
            int totalSamples = Math.Min(samples.Length, timestamps.Length);

            if (totalSamples < fftSize) return EmptyResult();

            // Estimate sample rate
            double sampleRate = EstimateSampleRate(timestamps, totalSamples, channel.SampleRate);
            if (sampleRate <= 0) return EmptyResult();

            // Compute total time steps
            int totalTimeSteps = 0;
            // For example, 10000 samples with fftSize 1024 and hopSize 512 gives frame starts 0
            // through 8704, so 18 frames.
            for (int pos = 0; pos + fftSize <= totalSamples; pos += hopSize)
                totalTimeSteps++;

            if (totalTimeSteps == 0) return EmptyResult();

            // Compute output dimensions (downsample if needed)
            int fullFreqBins = fftSize / 2;
            // Each skip is a ceiling division by its cap. For example, 450 frames gives a skip of
            // 3, and fftSize 2048 gives 1024 bins with a skip of 4.
            int timeStepSkip = (int)Math.Ceiling((double)totalTimeSteps / MaxTimeSteps);
            int freqBinSkip = (int)Math.Ceiling((double)fullFreqBins / MaxFreqBins);

            // Ceiling division here gives a partial last group its own row: 450 frames with skip 3
            // yields 150 rows.
            int numTimeSteps = (totalTimeSteps + timeStepSkip - 1) / timeStepSkip;
            int numFreqBins = (fullFreqBins + freqBinSkip - 1) / freqBinSkip;

            double[] timeAxis = new double[numTimeSteps];
            double[] freqAxis = new double[numFreqBins];
            double[,] amplitudes = new double[numTimeSteps, numFreqBins];

            // Frequency axis: skip DC bin (bin 0) for display
            for (int fi = 0; fi < numFreqBins; fi++)
            {
                // Column fi maps to bin fi*skip+1. With skip 1 the last column lands on the
                // Nyquist bin fftSize/2, which is still inside the buffer.
                int k = fi * freqBinSkip + 1; // skip DC
                freqAxis[fi] = k * sampleRate / fftSize;
            }

            // Temporary buffers for FFT
            double[] windowedBuf = new double[fftSize];
            // The buffers are reused for every frame. The FFT overwrites fftIm in place, so it is
            // zeroed again for each frame.
            double[] fftRe = new double[fftSize];
            double[] fftIm = new double[fftSize];

            int stepIdx = 0;
            int stepCounter = 0;

            // This loop visits the same frame positions as the counting loop above; stepIdx guards
            // against writing past the output rows.
            for (int pos = 0; pos + fftSize <= totalSamples && stepIdx < numTimeSteps;
                 pos += hopSize)
            {
                // Only frames whose running counter is a multiple of the skip are computed; a skip
                // of 3 keeps frames 0, 3, 6 and so on.
                if (stepCounter % timeStepSkip != 0)
                {
                    stepCounter++;
                    continue;
                }

                // Copy and apply window
                Array.Copy(samples, pos, windowedBuf, 0, fftSize);
                // The window is applied to the copy, leaving the channel's own samples unchanged.
                ApplyWindow(windowedBuf, windowType);

                // Pack into complex arrays
                for (int i = 0; i < fftSize; i++)
                {
                    fftRe[i] = windowedBuf[i];
                    fftIm[i] = 0;
                }

                // Compute FFT
                ComputeCooleyTukey(fftRe, fftIm, fftSize);

                // Compute magnitude for each downsampled frequency bin
                for (int fi = 0; fi < numFreqBins; fi++)
                {
                    int k = fi * freqBinSkip + 1; // skip DC bin
                    double re = fftRe[k];
                    double im = fftIm[k];
                    double magnitude = Math.Sqrt(re * re + im * im);

                    // Convert to single-sided amplitude (double for non-DC/non-Nyquist)
                    double ampLinear = (k == fftSize / 2 ? 1.0 : 2.0) * magnitude / fftSize;

                    // Convert to dB
                    amplitudes[stepIdx, fi] = 20.0 * Math.Log10(ampLinear + 1e-10);
                }

                // Compute center time for this step
                int stepCenter = pos + fftSize / 2;
                // The time is the frame centre counted from the first sample, not from
                // timestamps[0]. A frame at pos 512 with fftSize 1024 at 1000 Hz sits at 1.024 s.
                timeAxis[stepIdx] = stepCenter / sampleRate;

                stepIdx++;
                stepCounter++;
            }

            return new SpectrogramResult
            {
                TimeAxis = timeAxis,
                FreqAxis = freqAxis,
                Amplitudes = amplitudes
            };
        }

        /// <summary>
        /// Returns zero-length arrays rather than null, so callers can test Length.
        /// </summary>
        private static SpectrogramResult EmptyResult()
        {
            return new SpectrogramResult
            {
                TimeAxis = new double[0],
                FreqAxis = new double[0],
                Amplitudes = new double[0, 0]
            };
        }

        /// <summary>
        /// Estimates sample rate from timestamps. Falls back to provided sampleRate.
        /// </summary>
        private static double EstimateSampleRate(DateTime[] timestamps, int count, double fallback)
        {
            // This rate estimate takes the timestamps before the stored rate. The stored rate is
            // used only when the timestamps cannot give a rate, and a result of 0 makes Compute
            // return an empty result.
            if (count < 2) return fallback > 0 ? fallback : 0;

            double totalSeconds = (timestamps[count - 1] - timestamps[0]).TotalSeconds;
            if (totalSeconds <= 0) return fallback > 0 ? fallback : 0;

            // The rate counts intervals rather than samples: 1001 timestamps spanning 1 s give
            // 1000 Hz.
            return (count - 1) / totalSeconds;
        }

        /// <summary>
        /// Applies a window function in-place to the sample buffer.
        /// </summary>
        private static void ApplyWindow(double[] samples, FftWindowType windowType)
        {
            int n = samples.Length;
            // Returning early for n <= 1 also avoids dividing by nMinus1 when it is zero.
            if (windowType == FftWindowType.Rectangular || n <= 1) return;

            double nMinus1 = n - 1;

            for (int i = 0; i < n; i++)
            {
                double windowValue;
                switch (windowType)
                {
                    case FftWindowType.Hann:
                        // Dividing by n-1 makes the Hann window reach zero at both the first and
                        // last sample.
                        windowValue = 0.5 * (1.0 - Math.Cos(2.0 * Math.PI * i / nMinus1));
                        break;

                    case FftWindowType.Hamming:
                        windowValue = 0.54 - 0.46 * Math.Cos(2.0 * Math.PI * i / nMinus1);
                        break;

                    case FftWindowType.Blackman:
                        windowValue = 0.42 - 0.5 * Math.Cos(2.0 * Math.PI * i / nMinus1)
                            + 0.08 * Math.Cos(4.0 * Math.PI * i / nMinus1);
                        break;

                    // Any window type without a case here is treated like Rectangular, with a
                    // factor of 1.
                    default:
                        windowValue = 1.0;
                        break;
                }

                samples[i] *= windowValue;
            }
        }

        /// <summary>
        /// Radix-2 Cooley-Tukey FFT (in-place, iterative DIT).
        /// </summary>
        private static void ComputeCooleyTukey(double[] re, double[] im, int n)
        {
            // Bit-reversal permutation
            int j = 0;
            // The bit-reversed index j is built incrementally. For n = 8, index 1 pairs with 4 and
            // 3 with 6, and the i < j test swaps each pair only once.
            for (int i = 1; i < n; i++)
            {
                int bit = n >> 1;
                while ((j & bit) != 0) { j ^= bit; bit >>= 1; }
                j ^= bit;

                if (i < j)
                {
                    double tmp = re[i]; re[i] = re[j]; re[j] = tmp;
                    tmp = im[i]; im[i] = im[j]; im[j] = tmp;
                }
            }

            // Butterfly stages
            for (int len = 2; len <= n; len <<= 1)
            {
                // The negative angle gives the forward transform. No 1/N scaling is applied here;
                // the amplitude conversion divides by fftSize instead.
                double angle = -2.0 * Math.PI / len;
                double wCos = Math.Cos(angle);
                double wSin = Math.Sin(angle);

                for (int i = 0; i < n; i += len)
                {
                    double curCos = 1.0;
                    double curSin = 0.0;

                    for (int k = 0; k < (len >> 1); k++)
                    {
                        double uRe = re[i + k];
                        double uIm = im[i + k];

                        double vRe = re[i + k + (len >> 1)] * curCos - im[i + k + (len >> 1)] * curSin;
                        double vIm = re[i + k + (len >> 1)] * curSin + im[i + k + (len >> 1)] * curCos;

                        re[i + k] = uRe + vRe;
                        im[i + k] = uIm + vIm;

                        re[i + k + (len >> 1)] = uRe - vRe;
                        im[i + k + (len >> 1)] = uIm - vIm;

                        // The twiddle factor is advanced by complex multiplication with the
                        // per-stage step, rather than by calling Cos and Sin for every k.
                        double newCos = curCos * wCos - curSin * wSin;
                        curSin = curCos * wSin + curSin * wCos;
                        curCos = newCos;
                    }
                }
            }
        }
    }
}

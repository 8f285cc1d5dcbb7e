using System;
using DataAnalysis.Models;

namespace DataAnalysis.Services
{
    /// <summary>Envelope demodulation result container.</summary>
    public class EnvelopeResult
    {
        public double[] TimeAxis;          // seconds, original time points (downsampled)
        public double[] OriginalSignal;    // bandpass-filtered signal (downsampled)
        public double[] Envelope;          // extracted envelope (downsampled)
        public double[] DemodFreqAxis;     // demodulated spectrum frequency axis
        public double[] DemodSpectrum;     // demodulated spectrum magnitude (FFT of envelope)
        public double SampleRate;          // original sample rate
    }

    /// <summary>
    /// Envelope demodulation: bandpass filter -> Hilbert transform -> envelope -> FFT of envelope.
    /// Implements an in-line FFT (Cooley-Tukey radix-2).
    /// </summary>
    public class EnvelopeService : IEnvelopeService
    {
        /// <summary>
        /// Caps each returned array for charting. The demod spectrum is capped separately from the
        /// time-domain arrays.
        /// </summary>
        private const int MaxOutputPoints = 5000;

        /// <summary>
        /// Performs envelope demodulation on the given channel data.
        /// </summary>
        /// <param name="channel">TDMS channel data with time-series values</param>
        /// <param name="centerHz">Centre frequency for the bandpass filter (Hz)</param>
        /// <param name="bandwidthHz">Bandwidth of the bandpass filter (Hz)</param>
        /// <returns>Envelope demodulation result with time axis, envelope, and demod spectrum</returns>
        public EnvelopeResult Compute(TdmsChannelData channel, double centerHz, double bandwidthHz)
        {
            if (channel == null) throw new ArgumentNullException(nameof(channel));
            if (channel.Values == null || channel.Values.Length == 0)
                throw new ArgumentException("Channel contains no samples.");
            if (centerHz <= 0)
                throw new ArgumentOutOfRangeException(nameof(centerHz), "Centre frequency must be positive.");
            if (bandwidthHz <= 0)
                throw new ArgumentOutOfRangeException(nameof(bandwidthHz), "Bandwidth must be positive.");

            // Unlike SpectrogramService, the stored SampleRate takes priority over the timestamps.
            double sampleRate = EstimateSampleRate(channel);
            if (sampleRate <= 0)
                throw new InvalidOperationException("Cannot determine sample rate from channel data.");

            int originalCount = channel.Values.Length;

            // ---- Step 1: Zero-pad to power of 2 for FFT efficiency ----
            int fftSize = NextPowerOf2(originalCount);
            double[] paddedRe = new double[fftSize];
            double[] paddedIm = new double[fftSize];
            for (int i = 0; i < originalCount; i++)
                paddedRe[i] = channel.Values[i];

            // Forward FFT
            CooleyTukey(paddedRe, paddedIm, fftSize, true);

            // ---- Step 2: Apply bandpass filter in frequency domain ----
            double freqRes = sampleRate / fftSize;
            // A band that reaches below 0 Hz is clipped to start at DC.
            double lowCut = centerHz - bandwidthHz * 0.5;
            double highCut = centerHz + bandwidthHz * 0.5;
            if (lowCut < 0) lowCut = 0;

            for (int k = 0; k < fftSize; k++)
            {
                // Bins above N/2 are mirrored to their negative-frequency magnitude, so the mask
                // stays symmetric and the inverse FFT stays real apart from rounding.
                double freq = k <= fftSize / 2
                    ? k * freqRes
                    : (fftSize - k) * freqRes;

                // Bins outside the band are zeroed with a hard cut, which can cause ringing in the
                // filtered signal.
                if (freq < lowCut || freq > highCut)
                {
                    paddedRe[k] = 0;
                    paddedIm[k] = 0;
                }
                // Note: positive and negative frequencies are both kept within band,
                // which is correct for a real signal's FFT (symmetric about DC).
            }

            // Inverse FFT to get bandpass-filtered signal
            CooleyTukey(paddedRe, paddedIm, fftSize, false);

            // ---- Step 3: Extract real parts (original length) -> bandpassed signal ----
            double[] bandpassedSignal = new double[originalCount];
            // Only the real part is kept. The imaginary part of the inverse FFT is rounding
            // residue from the symmetric mask.
            for (int i = 0; i < originalCount; i++)
                bandpassedSignal[i] = paddedRe[i];

            // ---- Step 4: Hilbert transform via analytic signal construction ----
            //   a. FFT of bandpassed signal
            //   b. Zero negative frequencies, double positive frequencies (DC and Nyquist unchanged)
            //   c. IFFT to obtain analytic signal
            //   d. Magnitude of analytic signal = envelope
            double[] hilbertRe = new double[fftSize];
            double[] hilbertIm = new double[fftSize];
            for (int i = 0; i < originalCount; i++)
                hilbertRe[i] = bandpassedSignal[i];
            // remaining samples are already zero

            // a. Forward FFT
            CooleyTukey(hilbertRe, hilbertIm, fftSize, true);

            // b. Apply frequency-domain Hilbert mask
            //    Positive frequencies: multiply by 2
            //    Negative frequencies: zero
            //    DC and Nyquist (fftSize/2): multiply by 1 (unchanged)
            int halfSize = fftSize / 2;
            // Doubling positive bins and zeroing negative ones turns the real signal into an
            // analytic signal, whose magnitude is the envelope.
            for (int k = 1; k < halfSize; k++)
            {
                hilbertRe[k] *= 2.0;
                hilbertIm[k] *= 2.0;
            }
            // Negative frequencies: multiply by 0 (zero them)
            for (int k = halfSize + 1; k < fftSize; k++)
            {
                hilbertRe[k] = 0;
                hilbertIm[k] = 0;
            }
            // DC (k=0) and Nyquist (k=halfSize) remain unchanged (factor 1)

            // c. Inverse FFT to get analytic signal
            CooleyTukey(hilbertRe, hilbertIm, fftSize, false);

            // d. Compute envelope = magnitude of analytic signal
            double[] envelope = new double[originalCount];
            for (int i = 0; i < originalCount; i++)
                envelope[i] = Math.Sqrt(hilbertRe[i] * hilbertRe[i]
                                       + hilbertIm[i] * hilbertIm[i]);

            // ---- Step 5: FFT of envelope (zero-pad to power of 2) ----
            double[] envRe = new double[fftSize];
            double[] envIm = new double[fftSize];
            for (int i = 0; i < originalCount; i++)
                envRe[i] = envelope[i];

            // Forward FFT
            CooleyTukey(envRe, envIm, fftSize, true);

            // ---- Step 6: Get demodulated spectrum (single-sided) ----
            int fftHalf = halfSize + 1; // DC through Nyquist inclusive
            double[] demodFreqAxis = new double[fftHalf];
            double[] demodSpectrum = new double[fftHalf];

            for (int k = 0; k < fftHalf; k++)
            {
                // The frequency step is sampleRate / fftSize, the same as the filter's resolution,
                // because the envelope uses the same padded length.
                demodFreqAxis[k] = k * freqRes;
                double mag = Math.Sqrt(envRe[k] * envRe[k] + envIm[k] * envIm[k]);
                // Amplitude scaling over the real sample count N, not the padded length: DC and
                // Nyquist are 1/N; all others are 2/N
                demodSpectrum[k] = (k == 0 || k == halfSize)
                    ? mag / originalCount
                    : 2.0 * mag / originalCount;
            }

            // ---- Step 7: Build time axis and downsample for chart display ----
            double[] timeAxis = new double[originalCount];
            // The stored timestamps are used only when they cover every sample. Otherwise the axis
            // is i / sampleRate.
            if (channel.Timestamps != null && channel.Timestamps.Length >= originalCount)
            {
                DateTime t0 = channel.Timestamps[0];
                for (int i = 0; i < originalCount; i++)
                    timeAxis[i] = (channel.Timestamps[i] - t0).TotalSeconds;
            }
            else
            {
                double dt = 1.0 / sampleRate;
                for (int i = 0; i < originalCount; i++)
                    timeAxis[i] = i * dt;
            }

            // Downsample time, signal, and envelope for chart rendering
            double[] dsTimeAxis = DownsampleDouble(timeAxis, MaxOutputPoints);
            // All arrays that share a length are downsampled with the same index pattern, so time,
            // signal and envelope stay aligned.
            double[] dsOriginal = DownsampleDouble(bandpassedSignal, MaxOutputPoints);
            double[] dsEnvelope = DownsampleDouble(envelope, MaxOutputPoints);

            // Downsample demod spectrum for chart rendering
            double[] dsDemodFreq = DownsampleDouble(demodFreqAxis, MaxOutputPoints);
            double[] dsDemodSpec = DownsampleDouble(demodSpectrum, MaxOutputPoints);

            return new EnvelopeResult
            {
                TimeAxis = dsTimeAxis,
                OriginalSignal = dsOriginal,
                Envelope = dsEnvelope,
                DemodFreqAxis = dsDemodFreq,
                DemodSpectrum = dsDemodSpec,
                SampleRate = sampleRate
            };
        }

        // ================================================================
        // Sample-rate estimation
        // ================================================================

        private static double EstimateSampleRate(TdmsChannelData channel)
        {
            // A stored positive rate wins. Otherwise the mean rate over the timestamps is used,
            // and 0 means unknown.
            if (channel.SampleRate > 0)
                return channel.SampleRate;

            DateTime[] timestamps = channel.Timestamps;
            if (timestamps == null || timestamps.Length < 2)
                return 0;

            double totalSeconds = (timestamps[timestamps.Length - 1] - timestamps[0]).TotalSeconds;
            if (totalSeconds <= 0)
                return 0;

            return (timestamps.Length - 1) / totalSeconds;
        }

        // ================================================================
        // Cooley-Tukey radix-2 FFT (in-place, iterative DIT)
        // ================================================================

        /// <summary>
        /// Radix-2 Cooley-Tukey FFT (in-place, iterative DIT).
        /// For inverse FFT (forward=false), conjugate twiddles and scale by 1/N.
        /// Assumes n is a power of 2.
        /// </summary>
        private static void CooleyTukey(double[] re, double[] im, int n, bool forward)
        {
            // Bit-reversal permutation
            int j = 0;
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
            double sign = forward ? -1.0 : 1.0;
            for (int len = 2; len <= n; len <<= 1)
            {
                // The inverse uses conjugate twiddles (positive angle) and then scales by 1/N
                // below, so a forward pass followed by an inverse pass gives back the input.
                double angle = sign * 2.0 * Math.PI / len;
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

                        double newCos = curCos * wCos - curSin * wSin;
                        curSin = curCos * wSin + curSin * wCos;
                        curCos = newCos;
                    }
                }
            }

            // For inverse FFT, scale by 1/N
            if (!forward)
            {
                double invN = 1.0 / n;
                for (int k = 0; k < n; k++)
                {
                    re[k] *= invN;
                    im[k] *= invN;
                }
            }
        }

        private static int NextPowerOf2(int n)
        {
            // Returns 1 for 0 or 1. For example, 1000 gives 1024. Inputs above 2^30 overflow the
            // shift.
            if (n <= 1) return 1;
            int p = 1;
            while (p < n) p <<= 1;
            return p;
        }

        // ================================================================
        // Downsampling
        // ================================================================

        /// <summary>Downsample a double array for chart rendering.</summary>
        private static double[] DownsampleDouble(double[] source, int maxPoints)
        {
            // Short arrays are returned as the same instance, not a copy.
            if (source.Length <= maxPoints) return source;

            double[] result = new double[maxPoints];
            // The first and last source points are always kept. For example, 10001 points down to
            // 5000 uses a step of about 2.0002.
            double step = (double)(source.Length - 1) / (maxPoints - 1);
            for (int i = 0; i < maxPoints; i++)
            {
                int srcIdx = (int)Math.Round(i * step);
                if (srcIdx >= source.Length) srcIdx = source.Length - 1;
                result[i] = source[srcIdx];
            }
            return result;
        }
    }
}

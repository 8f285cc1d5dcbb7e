using System;
using System.Linq;

namespace DataAnalysis.Services
{
    public class CampbellResult
    {
        public double[] RpmAxis;
        public double[] FreqAxis;
        public double[,] Amplitudes;
        public bool HasRpmChannel;
        public double[] TimeAxis;
        public int NumOrders;
        public double[][] OrderLineX;
        public double[][] OrderLineY;
    }

    public class CampbellService : ICampbellService
    {
        /// <summary>
        /// Compute the Campbell diagram (waterfall/3D spectrum) from vibration and optional RPM data.
        /// Signal is split into consecutive time windows; each window gets its own FFT.
        /// </summary>
        /// <param name="vibration">Vibration channel data.</param>
        /// <param name="rpmChannel">RPM channel data (may be null).</param>
        /// <param name="numWindows">Number of time windows (capped at 100).</param>
        /// <param name="fftSize">FFT size per window (rounded up to power of 2).</param>
        /// <param name="numOrders">Number of order lines to draw.</param>
        public CampbellResult Compute(
            TdmsChannelData vibration,
            TdmsChannelData rpmChannel,
            int numWindows,
            int fftSize,
            int numOrders)
        {
            if (vibration == null)
                throw new ArgumentNullException(nameof(vibration));
            if (vibration.Values == null || vibration.Values.Length == 0)
                throw new ArgumentException("Vibration channel has no data.", nameof(vibration));

            // --- Input validation ---
            numWindows = Math.Max(1, Math.Min(numWindows, 100));
            fftSize = NextPowerOf2(Math.Max(4, fftSize));
            numOrders = Math.Max(1, numOrders);

            var vibSignal = vibration.Values;
            int totalSamples = vibSignal.Length;

            // Estimate sample rate
            double fs = EstimateSampleRate(vibration);
            // With neither a SampleRate nor usable timestamps the axes are in samples rather than
            // seconds, since fs falls back to 1.
            if (fs <= 0) fs = 1.0;

            // --- Build FreqAxis (fftSize/2 entries) ---
            // Frequency axis starts at fs/fftSize (DC excluded for log scale)
            int halfFft = fftSize / 2;
            // FreqAxis[k] belongs to bin k+1, matching the amplitude loop that skips DC; example:
            // fs 1000 and fftSize 1024 give 0.977, 1.953, ... Hz.
            double[] freqAxis = new double[halfFft];
            for (int k = 0; k < halfFft; k++)
                freqAxis[k] = (k + 1) * fs / fftSize;

            // --- Determine RPM axis ---
            bool hasRpmChannel = rpmChannel != null
                && rpmChannel.Values != null
                && rpmChannel.Values.Length > 0;

            double[] rpmAxis = new double[numWindows];

            // Time is measured from the first sample, so tMid is relative, not a wall-clock
            // timestamp.
            double totalDuration = (totalSamples - 1) / fs;
            double windowDuration = totalDuration / numWindows;
            double[] timeAxis = new double[numWindows];
            for (int w = 0; w < numWindows; w++)
            {
                double tMid = (w + 0.5) * windowDuration;
                timeAxis[w] = tMid;

                // --- Compute RPM axis values ---
                if (hasRpmChannel)
                {
                    // Same split as the spectrogram loop below, so every RPM value describes
                    // exactly the samples of its FFT window.
                    int wStart = (int)Math.Round((double)w / numWindows * totalSamples);
                    int wEnd   = (int)Math.Round((double)(w + 1) / numWindows * totalSamples) - 1;
                    wStart = Math.Max(0, Math.Min(wStart, totalSamples - 1));
                    wEnd   = Math.Max(wStart, Math.Min(wEnd, totalSamples - 1));
                    rpmAxis[w] = AverageRpmInRange(vibration, rpmChannel, wStart, wEnd);
                }
                else
                {
                    // NaN would corrupt the heatmap axis → use 0 instead
                    rpmAxis[w] = 0.0;
                }
            }

            // --- Allocate amplitude matrix ---
            var amplitudes = new double[numWindows, halfFft];

            // --- Compute spectrogram ---
            // Each window is INDEPENDENTLY FFT'd (true spectrogram/Campbell analysis).
            for (int w = 0; w < numWindows; w++)
            {
                int wStart = (int)Math.Round((double)w / numWindows * totalSamples);
                int wEnd   = (int)Math.Round((double)(w + 1) / numWindows * totalSamples) - 1;
                wStart = Math.Max(0, Math.Min(wStart, totalSamples - 1));
                wEnd   = Math.Max(wStart, Math.Min(wEnd, totalSamples - 1));

                // A window longer than fftSize only uses its first fftSize samples; a shorter one
                // is zero-padded after the Hann taper.
                int wLen = Math.Min(wEnd - wStart + 1, fftSize);

                // Pad/trim to fftSize, apply Hann window within the window's own data
                var buf = new double[fftSize];
                var imPad = new double[fftSize];
                Array.Copy(vibSignal, wStart, buf, 0, wLen);

                // The taper spans only the wLen real samples, so the padding stays zero and does
                // not sharpen the window edges.
                ApplyHann(buf, wLen);
                ComputeCooleyTukey(buf, imPad, fftSize);

                for (int k = 0; k < halfFft; k++)
                {
                    int bin = k + 1;
                    double mag = Math.Sqrt(buf[bin] * buf[bin] + imPad[bin] * imPad[bin]);
                    // Normalised by fftSize even when wLen is shorter, so short windows read lower
                    // than full ones.
                    double ampNorm = 2.0 * mag / fftSize;
                    // The 1e-10 floor keeps empty bins at -200 dB instead of negative infinity
                    // from Log10(0).
                    double ampDb = 20.0 * Math.Log10(ampNorm + 1e-10);
                    amplitudes[w, k] = ampDb;
                }
            }

            // --- Build OrderLines ---
            // In Campbell diagram (RPM on X, Freq on Y):
            //   Order N at rpm R has frequency: Freq = N × R / 60
            //   So order n lines have X = rpmAxis[], Y = rpmAxis[] × n / 60
            //   Without an RPM channel the X axis is time and the lines stay at 0
            double[] lineXAxis = hasRpmChannel ? rpmAxis : timeAxis;
            var orderLineX = new double[numOrders][];
            var orderLineY = new double[numOrders][];

            for (int n = 0; n < numOrders; n++)
            {
                int order = n + 1;
                orderLineX[n] = new double[numWindows];
                orderLineY[n] = new double[numWindows];

                for (int w = 0; w < numWindows; w++)
                {
                    // X and Y arrays share index w, so each line has one point per window.
                    orderLineX[n][w] = lineXAxis[w];
                    if (hasRpmChannel)
                    {
                        // Y = N × RPM / 60 (frequency for order N at this RPM)
                        orderLineY[n][w] = rpmAxis[w] / 60.0 * order;
                    }
                    else
                    {
                        // No RPM channel → order frequencies are unknown
                        orderLineY[n][w] = 0.0;
                    }
                }
            }

            return new CampbellResult
            {
                RpmAxis = rpmAxis,
                FreqAxis = freqAxis,
                Amplitudes = amplitudes,
                HasRpmChannel = hasRpmChannel,
                TimeAxis = timeAxis,
                NumOrders = numOrders,
                OrderLineX = orderLineX,
                OrderLineY = orderLineY,
            };
        }

        // === HELPERS ===

        /// <summary>Estimate sample rate from timestamps, or use SampleRate property.</summary>
        private static double EstimateSampleRate(TdmsChannelData ch)
        {
            if (ch.SampleRate > 0) return ch.SampleRate;
            var ts = ch.Timestamps;
            if (ts == null || ts.Length < 2) return 0;
            double duration = (ts[ts.Length - 1] - ts[0]).TotalSeconds;
            if (duration <= 0) return 0;
            // Example: 1001 timestamps over 1 s give 1000 Hz; returns 0 when undeterminable and
            // the caller substitutes 1.
            return (ts.Length - 1) / duration;
        }

        /// <summary>Average RPM value over a vibration sample index range.</summary>
        /// <param name="vibration">Vibration channel (for timestamp lookups)</param>
        /// <param name="rpmChannel">RPM channel</param>
        /// <param name="wStart">Window start index in vibration channel</param>
        /// <param name="wEnd">Window end index in vibration channel</param>
        private static double AverageRpmInRange(
            TdmsChannelData vibration, TdmsChannelData rpmChannel, int wStart, int wEnd)
        {
            int rpmLen = rpmChannel.Values.Length;
            int vibLen = vibration.Values.Length;

            // Index-based mapping as fallback
            int rpmStart = (int)Math.Round((double)wStart / vibLen * rpmLen);
            // Fallback when either channel lacks timestamps; vibration indexes are scaled
            // proportionally onto the RPM array.
            int rpmEnd   = (int)Math.Round((double)wEnd   / vibLen * rpmLen);

            // Prefer timestamp-based mapping (more precise for irregular sample rates)
            if (vibration.Timestamps != null && vibration.Timestamps.Length > 0
                && rpmChannel.Timestamps != null && rpmChannel.Timestamps.Length > 0)
            {
                DateTime tStart = wStart < vibration.Timestamps.Length
                    ? vibration.Timestamps[wStart]
                    : vibration.Timestamps[vibration.Timestamps.Length - 1];
                DateTime tEnd = wEnd < vibration.Timestamps.Length
                    ? vibration.Timestamps[wEnd]
                    : vibration.Timestamps[vibration.Timestamps.Length - 1];

                rpmStart = FindNearestRpmIndex(rpmChannel.Timestamps, tStart);
                rpmEnd   = FindNearestRpmIndex(rpmChannel.Timestamps, tEnd);
            }

            // Clamping with rpmEnd >= rpmStart ensures at least one RPM sample, so the division
            // below never divides by zero.
            rpmStart = Math.Max(0, Math.Min(rpmStart, rpmLen - 1));
            rpmEnd   = Math.Max(rpmStart, Math.Min(rpmEnd, rpmLen - 1));

            // Average RPM across the matched window
            double sum = 0.0;
            for (int i = rpmStart; i <= rpmEnd; i++)
                sum += rpmChannel.Values[i];
            return sum / (rpmEnd - rpmStart + 1);
        }

        /// <summary>Binary search for the first RPM sample index at or after the timestamp.</summary>
        private static int FindNearestRpmIndex(System.DateTime[] timestamps, System.DateTime target)
        {
            // Requires ascending timestamps; a target after the last sample returns the last
            // index, not one past it.
            int lo = 0, hi = timestamps.Length - 1;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (timestamps[mid] < target) lo = mid + 1;
                else hi = mid;
            }
            return lo;
        }

        /// <summary>Apply Hann window in-place.</summary>
        private static void ApplyHann(double[] re, int n)
        {
            // n is the count of real samples; entries past n are not touched.
            if (n <= 1) return;
            double nm1 = n - 1;
            for (int i = 0; i < n; i++)
                re[i] *= 0.5 * (1.0 - Math.Cos(2.0 * Math.PI * i / nm1));
        }

        /// <summary>Classic in-place Cooley-Tukey FFT (radix-2).</summary>
        private static void ComputeCooleyTukey(double[] re, double[] im, int n)
        {
            // bit-reversal permutation
            int j = 0;
            for (int i = 1; i < n; i++)
            {
                int bit = n >> 1;
                while ((j & bit) != 0) { j ^= bit; bit >>= 1; }
                j ^= bit;
                if (i < j)
                {
                    double tmp;
                    tmp = re[i]; re[i] = re[j]; re[j] = tmp;
                    tmp = im[i]; im[i] = im[j]; im[j] = tmp;
                }
            }

            for (int len = 2; len <= n; len <<= 1)
            {
                double ang = -2.0 * Math.PI / len;
                double wRe = Math.Cos(ang), wIm = Math.Sin(ang);
                for (int i = 0; i < n; i += len)
                {
                    double uRe = 1.0, uIm = 0.0;
                    int half = len / 2;
                    for (int k = 0; k < half; k++)
                    {
                        double aR = re[i + k], aI = im[i + k];
                        double bR = re[i + k + half] * uRe - im[i + k + half] * uIm;
                        double bI = re[i + k + half] * uIm + im[i + k + half] * uRe;
                        re[i + k]        = aR + bR; im[i + k]        = aI + bI;
                        re[i + k + half] = aR - bR; im[i + k + half] = aI - bI;
                        double nuRe = uRe * wRe - uIm * wIm;
                        uIm = uRe * wIm + uIm * wRe;
                        uRe = nuRe;
                    }
                }
            }
        }

        private static int NextPowerOf2(int n)
        {
            if (n <= 1) return 1;
            int p = 1;
            while (p < n) p <<= 1;
            return p;
        }
    }
}

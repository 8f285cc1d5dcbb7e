/*
 * Turns a time-based vibration signal into an order spectrum using an RPM channel. The RPM samples
 * are integrated into a running revolution count, and the time span both channels share is cut
 * into evenly spaced shaft angles. The vibration is linearly interpolated at the time each angle
 * is reached. That angle-domain signal is Hann-windowed, zero-padded to a power of two and run
 * through the radix-2 FFT, so each bin sits at a fixed multiple of shaft speed however RPM varied.
 * The single-sided amplitudes are thinned to at most MaxOutputBins points before they are
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataAnalysis.Services
{
    public class OrderTrackingService : IOrderTrackingService
    {
        /// <summary>
        /// Upper bound on the number of order/amplitude pairs in the result; longer spectra are
        /// thinned by Downsample.
        /// </summary>
        private const int MaxOutputBins = 500;
        
        /// <summary>
        /// The order of steps matters: the angle integral must be complete before AngleAt and the
        /// resampling loop read cumAngle. The window is applied to the angle grid before
        /// zero-padding, so it spans only real samples. Inputs that cannot yield at least eight
        /// angle samples raise an exception instead of returning an empty result.
        /// </summary>
        public OrderTrackingResult Compute(TdmsChannelData vibration, TdmsChannelData rpm, int samplesPerRev)
        {
            // Validate inputs
            if (vibration == null) throw new ArgumentNullException("vibration");
            if (rpm == null) throw new ArgumentNullException("rpm");
            if (samplesPerRev < 8) throw new ArgumentOutOfRangeException("samplesPerRev", "Must be >= 8");
            if (vibration.Values == null || vibration.Values.Length < 4 || vibration.Timestamps == null || vibration.Timestamps.Length < 4)
                throw new InvalidOperationException("Vibration channel has insufficient data.");
            if (rpm.Values == null || rpm.Values.Length < 2 || rpm.Timestamps == null || rpm.Timestamps.Length < 2)
                throw new InvalidOperationException("RPM channel has insufficient data.");

            // Common time range
            var vStart = vibration.Timestamps[0];
            var vEnd = vibration.Timestamps[vibration.Timestamps.Length - 1];
            var rStart = rpm.Timestamps[0];
            var rEnd = rpm.Timestamps[rpm.Timestamps.Length - 1];
            // The overlap starts at the later of the two first timestamps and ends at the earlier
            // of the two last ones. All later times are seconds relative to commonStart, so
            // samples taken before the overlap get negative times.
            var commonStart = vStart > rStart ? vStart : rStart;
            var commonEnd = vEnd < rEnd ? vEnd : rEnd;
            if (commonEnd <= commonStart)
                throw new InvalidOperationException("Vibration and RPM channels have no overlapping time range.");

            // Time axes
            int rpmN = rpm.Timestamps.Length;
            double[] rT = new double[rpmN];
            double[] rV = rpm.Values;
            for (int i = 0; i < rpmN; i++)
                rT[i] = (rpm.Timestamps[i] - commonStart).TotalSeconds;

            int vibN = vibration.Timestamps.Length;
            double[] vT = new double[vibN];
            double[] vV = vibration.Values;
            for (int i = 0; i < vibN; i++)
                vT[i] = (vibration.Timestamps[i] - commonStart).TotalSeconds;

            double segmentDurationSec = (commonEnd - commonStart).TotalSeconds;
            if (segmentDurationSec <= 0)
                throw new InvalidOperationException("Common time range is zero length.");

            // Compute cumulative angle by trapezoidal integration of RPM
            double[] cumAngle = new double[rpmN];
            cumAngle[0] = 0.0;
            // Negative RPM is clamped to zero both here and in the integral, so the angle never
            // decreases; the forward-only pointers below rely on cumAngle being non-decreasing.
            // meanRpm averages every RPM sample, not only those inside the overlap.
            double rpmSum = Math.Max(0, rV[0]);
            for (int i = 1; i < rpmN; i++)
            {
                double dt = rT[i] - rT[i - 1];
                // A backwards timestamp step adds no angle instead of subtracting some.
                if (dt < 0) dt = 0;
                double r0 = rV[i - 1] < 0 ? 0 : rV[i - 1];
                double r1 = rV[i] < 0 ? 0 : rV[i];
                // trapezoidal: Δrev = (r0+r1)/2/60 * dt (rpm → rev/sec)
                cumAngle[i] = cumAngle[i - 1] + (r0 + r1) * 0.5 / 60.0 * dt;
                rpmSum += r1;
            }

            // The grid spans only the overlap: from the angle reached at commonStart (time 0) to the
            // one reached at commonEnd.
            double startRev = AngleAt(rT, cumAngle, 0);
            // commonStart is never earlier than the first RPM timestamp and commonEnd never later
            // than the last, so both AngleAt calls interpolate inside the RPM record.
            double totalRev = AngleAt(rT, cumAngle, segmentDurationSec) - startRev;
            double meanRpm = rpmSum / rpmN;

            if (totalRev <= 0)
                throw new InvalidOperationException("Computed angle is zero — RPM channel may contain only zeros.");

            // Resample vibration to uniform angle grid
            int numSamples = (int)Math.Floor(totalRev * samplesPerRev);
            if (numSamples < 8)
                throw new InvalidOperationException(
                    "Too few revolutions to build a meaningful angle grid. Reduce samplesPerRev or use a longer signal segment.");

            double dAngle = 1.0 / samplesPerRev;
            double[] angleGrid = new double[numSamples];
            // Both pointers only move forward: grid angles rise and cumAngle never falls, so the
            // matching times rise too. Each pointer is capped at length minus two so that index +
            // 1 stays valid.
            int ri = 0, vi = 0;
            for (int k = 0; k < numSamples; k++)
            {
                double ang = startRev + k * dAngle;

                // advance RPM pointer
                while (ri < rpmN - 2 && cumAngle[ri + 1] < ang) ri++;
                double timeSeconds;
                {
                    double angSpan = cumAngle[ri + 1] - cumAngle[ri];
                    // A zero span means the shaft stood still between these RPM samples; the angle
                    // is pinned to the earlier sample's time instead of dividing by zero.
                    if (angSpan <= 0)
                        timeSeconds = rT[ri];
                    else
                    {
                        // Inverts the angle integral linearly between two RPM samples. Example:
                        // angle 3.25 between cumAngle 3.0 at 1.0 s and 3.5 at 1.1 s gives frac 0.5
                        // and time 1.05 s.
                        double frac = (ang - cumAngle[ri]) / angSpan;
                        timeSeconds = rT[ri] + frac * (rT[ri + 1] - rT[ri]);
                    }
                }

                // advance vibration pointer
                while (vi < vibN - 2 && vT[vi + 1] < timeSeconds) vi++;
                double dT = vT[vi + 1] - vT[vi];
                if (dT <= 0)
                {
                    angleGrid[k] = vV[vi];
                }
                else
                {
                    double vFrac = (timeSeconds - vT[vi]) / dT;
                    // Clamping holds the edge sample when the requested time lies outside the
                    // bracketing vibration interval, instead of extrapolating.
                    if (vFrac < 0) vFrac = 0;
                    if (vFrac > 1) vFrac = 1;
                    angleGrid[k] = vV[vi] + vFrac * (vV[vi + 1] - vV[vi]);
                }
            }

            // Apply Hann window
            ApplyHannWindow(angleGrid);

            // Compute FFT — zero-pad to next power of 2 for correct amplitude
            int fftSize = NextPowerOf2(numSamples);
            // Example: 659 grid points are padded to 1024. The 365 trailing zeros refine the bin
            // spacing but add no energy.
            double[] re = new double[fftSize];
            double[] im = new double[fftSize];
            for (int k = 0; k < numSamples; k++) re[k] = angleGrid[k];
            ComputeCooleyTukey(re, im, fftSize);

            // Orders — single-sided spectrum: k=1..fftSize/2
            int halfN = fftSize / 2;
            var srcOrders = new List<double>(halfN);
            var srcAmps = new List<double>(halfN);

            // Frequency axis: order k has frequency k * (samplesPerRev / fftSize) cycles per revolution
            double orderStep = (double)samplesPerRev / fftSize;

            // Bin 0 (DC) is skipped and bin halfN is included. With 64 samples per revolution and
            // fftSize 1024, orderStep is 0.0625, so bin 16 is order 1 and the last bin is order
            // 32, half of samplesPerRev.
            for (int k = 1; k <= halfN; k++)
            {
                double mag = Math.Sqrt(re[k] * re[k] + im[k] * im[k]);
                // The factor 2 folds the mirrored negative-frequency half into a single-sided
                // amplitude. The division is by the padded fftSize, not by numSamples.
                double amp = 2.0 * mag / fftSize; // normalized single-sided
                double order = k * orderStep;
                srcOrders.Add(order);
                srcAmps.Add(amp);
            }

            // Downsample
            double[] outOrders, outAmps;
            Downsample(srcOrders, srcAmps, MaxOutputBins, out outOrders, out outAmps);

            // Downsample always keeps the last source point, so MaxOrder equals halfN * orderStep.
            double maxOrder = outOrders.Length > 0 ? outOrders[outOrders.Length - 1] : 0;

            return new OrderTrackingResult
            {
                Orders = outOrders,
                Amplitudes = outAmps,
                MaxOrder = maxOrder,
                MeanRpm = meanRpm,
                VibrationChannel = vibration.ChannelInfo != null ? vibration.ChannelInfo.DisplayName : string.Empty,
                RpmChannel = rpm.ChannelInfo != null ? rpm.ChannelInfo.DisplayName : string.Empty
            };
        }

        /// <summary>
        /// Cumulative angle (revolutions) at time t, interpolated linearly between the RPM samples
        /// around it.
        /// </summary>
        private static double AngleAt(double[] rT, double[] cumAngle, double t)
        {
            // Scans from the start on every call. i stops at length minus two so i + 1 is valid,
            // and frac is clamped so times outside the RPM record return the end value of the
            // nearest bracket.
            int i = 0;
            while (i < rT.Length - 2 && rT[i + 1] < t) i++;
            double span = rT[i + 1] - rT[i];
            if (span <= 0) return cumAngle[i];
            double frac = Math.Max(0, Math.Min(1, (t - rT[i]) / span));
            return cumAngle[i] + frac * (cumAngle[i + 1] - cumAngle[i]);
        }

        /// <summary>
        /// Symmetric Hann window over the whole array: the first and last samples become zero, and
        /// the centre sample of an odd-length array keeps full weight. Arrays of one element or
        /// fewer are left unchanged, which also avoids dividing by zero.
        /// </summary>
        private static void ApplyHannWindow(double[] samples)
        {
            int n = samples.Length;
            if (n <= 1) return;
            double nMinus1 = n - 1;
            for (int i = 0; i < n; i++)
            {
                double w = 0.5 * (1.0 - Math.Cos(2.0 * Math.PI * i / nMinus1));
                samples[i] *= w; // w >= 0 always, no negative bias
            }
        }

        /// <summary>Classic in-place Cooley-Tukey FFT (radix-2).</summary>
        private static void ComputeCooleyTukey(double[] re, double[] im, int n)
        {
            // bit-reversal permutation
            int j = 0;
            // n must be a power of two. The loop reorders both arrays into bit-reversed index
            // order, e.g. for n = 8 index 1 (001) swaps with 4 (100); the i < j test swaps each
            // pair only once.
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

            // Butterfly stages for block sizes 2, 4, ..., n. The twiddle u starts at 1 and is
            // multiplied by exp(-2πi/len) after each butterfly, giving the forward transform with
            // no 1/n scaling.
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
                        re[i + k] = aR + bR; im[i + k] = aI + bI;
                        re[i + k + half] = aR - bR; im[i + k + half] = aI - bI;
                        // rotate the twiddle factor
                        double nuRe = uRe * wRe - uIm * wIm;
                        uIm = uRe * wIm + uIm * wRe;
                        uRe = nuRe;
                    }
                }
            }
        }

        /// <summary>
        /// Smallest power of two not below n, e.g. 659 gives 1024 and 1024 stays 1024.
        /// </summary>
        private static int NextPowerOf2(int n)
        {
            if (n <= 1) return 1;
            int p = 1;
            while (p < n) p <<= 1;
            return p;
        }

        /// <summary>
        /// Picks evenly spaced source indices by rounding; values between picks are dropped, not
        /// averaged. Example: 512 points into 500 give ratio 511/499 ≈ 1.024, so i = 0 takes index
        /// 0 and i = 499 takes index 511, keeping both ends. Inputs at or below maxPoints are
        /// copied unchanged.
        /// </summary>
        private static void Downsample(List<double> srcX, List<double> srcY,
            int maxPoints, out double[] outX, out double[] outY)
        {
            int count = srcX.Count;
            if (count <= maxPoints)
            {
                outX = srcX.ToArray();
                outY = srcY.ToArray();
                return;
            }
            outX = new double[maxPoints];
            outY = new double[maxPoints];
            double ratio = (double)(count - 1) / (maxPoints - 1);
            for (int i = 0; i < maxPoints; i++)
            {
                int srcIdx = (int)Math.Round(i * ratio);
                if (srcIdx >= count) srcIdx = count - 1;
                outX[i] = srcX[srcIdx];
                outY[i] = srcY[srcIdx];
            }
        }
    }
}

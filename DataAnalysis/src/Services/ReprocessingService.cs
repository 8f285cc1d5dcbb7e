/*
 * Derives virtual channels from raw channels that it finds by display name. It computes RPM from a
 * tacho signal, segment RMS of up to two vibration channels, the 1× phase angle of the X vibration
 * at tacho speed, and the peak FFT frequency of the X vibration. Compute resolves names ignoring
 * case, runs each enabled step in a fixed order, collects the non-null results and reports
 * progress after each step that ran. Each derived channel splits its source into consecutive
 * blocks of SegmentSize samples and emits one value per block, stamped with the block's middle
 * timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataAnalysis.Services
{
    /// <summary>
    /// One derived channel: one value per segment, paired with the timestamp of that segment's
    /// middle sample, so both arrays have equal length.
    /// </summary>
    public class VirtualChannelResult
    {
        public string ChannelName;
        public string Unit;
        public DateTime[] Timestamps;
        public double[] Values;
    }

    /// <summary>
    /// Settings for Compute. Channel names are matched against display names ignoring case; a step
    /// runs only when its flag is set and its channel names resolve.
    /// </summary>
    public class ReprocessingConfig
    {
        public string TachoChannelName;
        /// <summary>
        /// Passed as the first PeakDetector argument in every tacho-based step.
        /// </summary>
        public double TachoThreshold = 0.5;
        /// <summary>
        /// Handed to PeakDetector.GetCurrentRPM when the detected pulses are turned into RPM.
        /// </summary>
        public int PulsesPerRevolution = 1;
        /// <summary>
        /// Number of samples per output value; zero or a negative value falls back to 1024.
        /// </summary>
        public int SegmentSize = 1024;
        public string VibrationXChannelName;
        public string VibrationYChannelName;
        public bool ComputeRpm;
        public bool ComputeRms;
        public bool ComputeBalanceAngle;
        public bool ComputeDominantFrequency;
    }

    public class ReprocessingService : IReprocessingService
    {
        /// <summary>
        /// Re-compute derived measurements (RPM, RMS, balance angle, dominant frequency)
        /// from raw vibration and tacho channels, creating virtual channels.
        /// </summary>
        /// <param name="allChannels">Collected channel data.</param>
        /// <param name="config">Computation parameters.</param>
        /// <param name="progressCallback">Report progress from 0 to 1.</param>
        /// <returns>List of virtual channel results.</returns>
        public IList<VirtualChannelResult> Compute(
            IEnumerable<TdmsChannelData> allChannels,
            ReprocessingConfig config,
            Action<double> progressCallback)
        {
            if (allChannels == null)
                throw new ArgumentNullException("allChannels");
            if (config == null)
                throw new ArgumentNullException("config");

            // Build lookup by channel name
            var byName = new Dictionary<string, TdmsChannelData>(StringComparer.OrdinalIgnoreCase);
            // Channels without a display name are skipped. When two channels share a name, whether
            // or not they differ in case, the first one enumerated is kept.
            foreach (var ch in allChannels)
            {
                if (ch == null) continue;
                var name = ch.ChannelInfo != null ? ch.ChannelInfo.DisplayName : string.Empty;
                if (!string.IsNullOrEmpty(name) && !byName.ContainsKey(name))
                    byName[name] = ch;
            }

            var results = new List<VirtualChannelResult>();

            // The step count comes from flags and non-empty names only, while reportProgress runs
            // only for steps whose channels were found. When a named channel is missing, the
            // reported fraction stays below 1 until the final call.
            int totalSteps = 0;
            if (config.ComputeRpm && !string.IsNullOrEmpty(config.TachoChannelName)) totalSteps++;
            if (config.ComputeRms && !string.IsNullOrEmpty(config.VibrationXChannelName)) totalSteps++;
            if (config.ComputeRms && !string.IsNullOrEmpty(config.VibrationYChannelName)) totalSteps++;
            if (config.ComputeBalanceAngle && !string.IsNullOrEmpty(config.TachoChannelName)
                && !string.IsNullOrEmpty(config.VibrationXChannelName)) totalSteps++;
            if (config.ComputeDominantFrequency && !string.IsNullOrEmpty(config.VibrationXChannelName)) totalSteps++;

            if (totalSteps == 0) totalSteps = 1; // avoid division by zero

            int doneSteps = 0;

            // Shared by all steps: each call advances doneSteps and reports the new fraction, e.g.
            // the second of four steps reports 0.5.
            Action reportProgress = () =>
            {
                doneSteps++;
                progressCallback?.Invoke((double)doneSteps / (double)totalSteps);
            };

            // 1. RPM from tacho
            TdmsChannelData tacho = null;
            VirtualChannelResult rpmResult = null;
            if (config.ComputeRpm && !string.IsNullOrEmpty(config.TachoChannelName) &&
                byName.TryGetValue(config.TachoChannelName, out tacho))
            {
                rpmResult = ComputeRpm(tacho, config);
                if (rpmResult != null) results.Add(rpmResult);
                reportProgress();
            }
            else if (!string.IsNullOrEmpty(config.TachoChannelName))
            {
                // Look up the tacho channel for later steps even if RPM is not computed
                byName.TryGetValue(config.TachoChannelName, out tacho);
            }

            // Ensure tacho is set even if not computing RPM
            if (tacho == null && !string.IsNullOrEmpty(config.TachoChannelName))
                byName.TryGetValue(config.TachoChannelName, out tacho);

            // 2. RMS for VibrationX
            TdmsChannelData vibX = null;
            // vibX is resolved whether or not RMS is requested, because the balance-angle and
            // dominant-frequency steps also read it.
            if (!string.IsNullOrEmpty(config.VibrationXChannelName))
                byName.TryGetValue(config.VibrationXChannelName, out vibX);

            if (config.ComputeRms && vibX != null)
            {
                var rmsX = ComputeRms(vibX, config, "RMS_VibX (computed)", "g");
                if (rmsX != null) results.Add(rmsX);
                reportProgress();
            }

            // 3. RMS for VibrationY
            TdmsChannelData vibY = null;
            if (!string.IsNullOrEmpty(config.VibrationYChannelName))
                byName.TryGetValue(config.VibrationYChannelName, out vibY);

            if (config.ComputeRms && vibY != null)
            {
                var rmsY = ComputeRms(vibY, config, "RMS_VibY (computed)", "g");
                if (rmsY != null) results.Add(rmsY);
                reportProgress();
            }

            // 4. Balance angle (1× frequency phase)
            if (config.ComputeBalanceAngle && tacho != null && vibX != null)
            {
                // Uses the tacho channel found above even when ComputeRpm is off. The RPM result
                // is not reused here; speed is recomputed from the tacho samples.
                var ba = ComputeBalanceAngle(tacho, vibX, config);
                if (ba != null) results.Add(ba);
                reportProgress();
            }

            // 5. Dominant frequency (VibX)
            if (config.ComputeDominantFrequency && vibX != null)
            {
                var df = ComputeDominantFrequency(vibX, config);
                if (df != null) results.Add(df);
                reportProgress();
            }

            // Ensure we report 100% at the end
            progressCallback?.Invoke(1.0);

            // Results appear in step order (RPM, RMS X, RMS Y, balance angle, dominant frequency),
            // and each one is omitted when its helper returned null.
            return results;
        }

        /// <summary>
        /// Feeds a single PeakDetector with every tacho sample in time order and records its
        /// current RPM after each segment. Detector state therefore carries from one segment into
        /// the next rather than restarting. Only the first min(values, timestamps) samples are
        /// used.
        /// </summary>
        private static VirtualChannelResult ComputeRpm(TdmsChannelData tacho, ReprocessingConfig config)
        {
            var values = tacho.Values;
            var timestamps = tacho.Timestamps;
            if (values == null || timestamps == null || values.Length == 0)
                return null;

            int n = Math.Min(values.Length, timestamps.Length);
            int seg = config.SegmentSize > 0 ? config.SegmentSize : 1024;
            // Example: 2500 samples with SegmentSize 1024 give 3 segments covering 0–1023,
            // 1024–2047 and 2048–2499, stamped at indexes 512, 1536 and 2274.
            int numSegments = (int)Math.Ceiling((double)n / (double)seg);

            var resultTimestamps = new List<DateTime>();
            var resultValues = new List<double>();

            var detector = new DataAcquisition.Processing.Core.PeakDetector(
                config.TachoThreshold, 0.3, "?");

            for (int s = 0; s < numSegments; s++)
            {
                int start = s * seg;
                int end = Math.Min(start + seg, n);

                for (int i = start; i < end; i++)
                {
                    // PeakDetector takes time as the double returned by
                    // TimeHelper.DateTimeToCTime, not as a DateTime.
                    double ctime = DataAcquisition.Helpers.TimeHelper.DateTimeToCTime(timestamps[i]);
                    detector.AddSample(values[i], ctime);
                }

                int midIdx = start + (end - start) / 2;
                resultTimestamps.Add(timestamps[midIdx]);
                resultValues.Add(detector.GetCurrentRPM(config.PulsesPerRevolution));
            }

            return new VirtualChannelResult
            {
                ChannelName = "RPM (computed)",
                Unit = "RPM",
                Timestamps = resultTimestamps.ToArray(),
                Values = resultValues.ToArray()
            };
        }

        /// <summary>
        /// Root mean square per segment: square each sample, average over that segment's own count,
        /// then take the square root, so the shorter last segment divides by its real length.
        /// Example: samples 3 and 4 give sqrt((9 + 16) / 2) ≈ 3.54. The name and unit come from the
        /// caller.
        /// </summary>
        private static VirtualChannelResult ComputeRms(
            TdmsChannelData channel, ReprocessingConfig config,
            string channelName, string unit)
        {
            var values = channel.Values;
            var timestamps = channel.Timestamps;
            if (values == null || timestamps == null || values.Length == 0)
                return null;

            int n = Math.Min(values.Length, timestamps.Length);
            int seg = config.SegmentSize > 0 ? config.SegmentSize : 1024;
            int numSegments = (int)Math.Ceiling((double)n / (double)seg);

            var resultTimestamps = new DateTime[numSegments];
            var resultValues = new double[numSegments];

            for (int s = 0; s < numSegments; s++)
            {
                int start = s * seg;
                int end = Math.Min(start + seg, n);
                int actual = end - start;
                double sumSq = 0.0;
                for (int i = start; i < end; i++)
                {
                    sumSq += values[i] * values[i];
                }
                int midIdx = start + actual / 2;
                resultTimestamps[s] = timestamps[midIdx];
                // actual is at least 1 here because every segment start is below n; the zero
                // branch only guards the division.
                resultValues[s] = actual > 0 ? Math.Sqrt(sumSq / actual) : 0.0;
            }

            return new VirtualChannelResult
            {
                ChannelName = channelName,
                Unit = unit,
                Timestamps = resultTimestamps,
                Values = resultValues
            };
        }

        /// <summary>
        /// For each vibration segment, estimates shaft speed from the tacho samples up to the
        /// segment's last timestamp. It then takes the vibration phase at that 1× frequency with
        /// the Goertzel filter and reports it in degrees within [0, 360). Segments without a usable
        /// speed are skipped, and null is returned when none remain.
        /// </summary>
        private static VirtualChannelResult ComputeBalanceAngle(
            TdmsChannelData tacho, TdmsChannelData vibration, ReprocessingConfig config)
        {
            var tValues = tacho.Values;
            var tTimes = tacho.Timestamps;
            var vValues = vibration.Values;
            var vTimes = vibration.Timestamps;

            if (tValues == null || tTimes == null || tValues.Length == 0) return null;
            if (vValues == null || vTimes == null || vValues.Length == 0) return null;

            int n = Math.Min(vValues.Length, vTimes.Length);
            int seg = config.SegmentSize > 0 ? config.SegmentSize : 1024;
            int numSegments = (int)Math.Ceiling((double)n / (double)seg);

            // Goertzel needs the vibration sample rate; without two timestamps spanning a positive
            // time the whole channel yields null.
            double fs = EstimateSampleRate(vTimes);
            if (fs <= 0) return null;

            var resultTimestamps = new List<DateTime>();
            var resultValues = new List<double>();

            // A detector fed the entire tacho record gives a whole-run RPM, used as a fallback for
            // segments where the running detector reports no speed.
            var globalDetector = new DataAcquisition.Processing.Core.PeakDetector(
                config.TachoThreshold, 0.3, "?");
            int tn = Math.Min(tValues.Length, tTimes.Length);
            for (int i = 0; i < tn; i++)
                globalDetector.AddSample(
                    tValues[i], DataAcquisition.Helpers.TimeHelper.DateTimeToCTime(tTimes[i]));
            double meanRpm = globalDetector.GetCurrentRPM(config.PulsesPerRevolution);

            var segDetector = new DataAcquisition.Processing.Core.PeakDetector(
                config.TachoThreshold, 0.3, "?");
            // tachoPtr only advances, so segDetector accumulates tacho samples across segments and
            // each tacho sample is added at most once.
            int tachoPtr = 0;

            for (int s = 0; s < numSegments; s++)
            {
                int start = s * seg;
                int end = Math.Min(start + seg, n);
                int actual = end - start;
                if (actual <= 0) continue;

                DateTime t1;
                // Adds every tacho sample up to and including the segment's last vibration
                // timestamp. t1 is set in the loop initializer, and the AddSample call is the loop
                // body.
                for (t1 = vTimes[end - 1]; tachoPtr < tn && tTimes[tachoPtr] <= t1; tachoPtr++)
                    segDetector.AddSample(
                        tValues[tachoPtr],
                        DataAcquisition.Helpers.TimeHelper.DateTimeToCTime(tTimes[tachoPtr]));

                double segRpm = segDetector.GetCurrentRPM(config.PulsesPerRevolution);
                if (segRpm <= 0) segRpm = meanRpm;
                if (segRpm <= 0) continue;

                // Example: 1800 RPM gives f1x = 30 Hz, the once-per-revolution frequency probed in
                // this segment.
                double f1x = segRpm / 60.0;

                var segment = new double[actual];
                Array.Copy(vValues, start, segment, 0, actual);

                var goertzel = DataAcquisition.Processing.Harmonics.GoertzelFilter.Compute(
                    segment, actual, f1x, fs);
                // Item2 of the Goertzel result is taken as the phase in radians.
                double angleRad = goertzel.Item2;
                double angleDeg = angleRad * 180.0 / Math.PI;

                // C# % keeps the sign of the dividend, so adding 360 and applying % again maps any
                // angle into [0, 360). For example, -90 becomes 270 and 450 becomes 90.
                angleDeg = ((angleDeg % 360.0) + 360.0) % 360.0;
                int midIdx = start + actual / 2;
                resultTimestamps.Add(vTimes[midIdx]);
                resultValues.Add(angleDeg);
            }

            if (resultTimestamps.Count == 0) return null;

            return new VirtualChannelResult
            {
                ChannelName = "BalanceAngle_1x (computed)",
                Unit = "deg",
                Timestamps = resultTimestamps.ToArray(),
                Values = resultValues.ToArray()
            };
        }

        /// <summary>
        /// For each segment, zero-pads the raw samples (with no window) to a power of two and runs
        /// the FFT. It reports the frequency of the largest-magnitude bin from 1 to fftSize/2, so
        /// DC is skipped. Segments with fewer than four samples produce no value.
        /// </summary>
        private static VirtualChannelResult ComputeDominantFrequency(
            TdmsChannelData channel, ReprocessingConfig config)
        {
            var values = channel.Values;
            var timestamps = channel.Timestamps;
            if (values == null || timestamps == null || values.Length == 0)
                return null;

            int n = Math.Min(values.Length, timestamps.Length);
            int seg = config.SegmentSize > 0 ? config.SegmentSize : 1024;
            int numSegments = (int)Math.Ceiling((double)n / (double)seg);

            double fs = EstimateSampleRate(timestamps);
            if (fs <= 0) return null;

            var resultTimestamps = new List<DateTime>();
            var resultValues = new List<double>();

            for (int s = 0; s < numSegments; s++)
            {
                int start = s * seg;
                int end = Math.Min(start + seg, n);
                int actual = end - start;
                if (actual < 4) continue;

                int fftSize = NextPowerOf2(actual);
                var re = new double[fftSize];
                var im = new double[fftSize];
                for (int i = 0; i < actual; i++) re[i] = values[start + i];
                ComputeCooleyTukey(re, im, fftSize);

                int half = fftSize / 2;
                // peakIdx starts at bin 1 and the test is strict, so ties go to the lowest bin and
                // an all-zero segment reports bin 1's frequency.
                int peakIdx = 1;
                double peakMag = 0.0;
                for (int k = 1; k <= half; k++)
                {
                    double mag = Math.Sqrt(re[k] * re[k] + im[k] * im[k]);
                    if (mag > peakMag) { peakMag = mag; peakIdx = k; }
                }
                // Example: 1000 samples at 1000 Hz are padded to 1024; a peak in bin 51 gives 51 *
                // 1000 / 1024 ≈ 49.8 Hz.
                double peakFreq = peakIdx * fs / fftSize;
                int midIdx = start + actual / 2;
                resultTimestamps.Add(timestamps[midIdx]);
                resultValues.Add(peakFreq);
            }

            if (resultTimestamps.Count == 0) return null;

            return new VirtualChannelResult
            {
                ChannelName = "DominantFreq_VibX (computed)",
                Unit = "Hz",
                Timestamps = resultTimestamps.ToArray(),
                Values = resultValues.ToArray()
            };
        }

        /// <summary>
        /// Average rate from the first and last timestamps, computed as (count - 1) / span; e.g.
        /// 1001 timestamps over 1 s give 1000 Hz. Returns 0 for fewer than two timestamps or a
        /// non-positive span, and the callers turn that into a null result.
        /// </summary>
        private static double EstimateSampleRate(DateTime[] timestamps)
        {
            if (timestamps == null || timestamps.Length < 2) return 0;
            double totalSec = (timestamps[timestamps.Length - 1] - timestamps[0]).TotalSeconds;
            if (totalSec <= 0) return 0;
            return (timestamps.Length - 1) / totalSec;
        }

        /// <summary>
        /// Smallest power of two not below n, e.g. 1000 gives 1024.
        /// </summary>
        private static int NextPowerOf2(int n)
        {
            if (n <= 1) return 1;
            int p = 1;
            while (p < n) p <<= 1;
            return p;
        }

        /// <summary>
        /// Forward radix-2 FFT in place on re and im; n must be a power of two. The output is
        /// unscaled, so magnitudes grow with n, and ComputeDominantFrequency only compares them
        /// within one segment.
        /// </summary>
        private static void ComputeCooleyTukey(double[] re, double[] im, int n)
        {
            int j = 0;
            // Reorders both arrays into bit-reversed index order; the i < j test swaps each pair
            // only once.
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

            // Stages combine blocks of size 2, 4, ..., n. u is advanced by exp(-2πi/len) after
            // each butterfly instead of calling Cos and Sin for every bin.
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
    }
}

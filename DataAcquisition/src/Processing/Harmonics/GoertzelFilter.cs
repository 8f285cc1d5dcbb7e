using System;

namespace DataAcquisition.Processing.Harmonics
{
    /// <summary>
    /// Single-frequency DFT (Goertzel algorithm).
    /// </summary>
    public static class GoertzelFilter
    {
        /// <summary>
        /// Amplitude and phase (radians) of <paramref name="frequencyHz"/> over the first <paramref name="length"/> samples.
        /// Cosine phase, relative to the first sample: x = A·cos(2πft + φ) with t = 0 at samples[0] gives (A, φ).
        /// </summary>
        public static (double Amplitude, double Phase) Compute(double[] samples, int length, double frequencyHz, double sampleRateHz)
        {
            int n = Math.Min(length, samples.Length);
            if (n <= 0 || sampleRateHz <= 0)
                return (0, 0);

            double w = 2.0 * Math.PI * frequencyHz / sampleRateHz;
            double coeff = 2.0 * Math.Cos(w);
            double s1 = 0, s2 = 0;
            for (int i = 0; i < n; i++)
            {
                double s0 = samples[i] + coeff * s1 - s2;
                s2 = s1;
                s1 = s0;
            }

            // y = s1 − e^(−jw)·s2 = e^(jw(n−1))·X, where X = Σ x[i]·e^(−jwi); rotate back to get X.
            double yRe = s1 - Math.Cos(w) * s2;
            double yIm = Math.Sin(w) * s2;
            double rot = -w * (n - 1);
            double re = yRe * Math.Cos(rot) - yIm * Math.Sin(rot);
            double im = yRe * Math.Sin(rot) + yIm * Math.Cos(rot);

            return (2.0 * Math.Sqrt(re * re + im * im) / n, Math.Atan2(im, re));
        }
    }
}

/*
 * Checks two signal-processing routines against synthetic signals whose answers are known exactly.
 */
using System;
using DataAcquisition.Processing.Core;
using DataAcquisition.Processing.Harmonics;
using Xunit;

namespace Enterprise.Tests
{
    public class ProcessingTests
    {
        [Fact]
        public void PeakDetector_TenHertzSquareWaveAtOnePulsePerRev_Gives600Rpm()
        {
            var detector = new PeakDetector(0.5, 0.3, "tacho");
            Assert.Equal(0, detector.GetCurrentRPM(1));
            // Samples are 1 ms apart and the level flips every 50 samples, so one period is 100
            // samples (0.1 s, 10 Hz), and at one pulse per revolution 10 × 60 = 600 rpm.
            for (int i = 0; i < 1000; i++)
                detector.AddSample(i % 100 < 50 ? 0.0 : 1.0, i / 1000.0);
            Assert.Equal(600, detector.GetCurrentRPM(1), 6);
        }

        [Fact]
        public void GoertzelFilter_CosineAt50Hz_GivesAmplitudeAndCosinePhase()
        {
            var samples = new double[1000];
            for (int i = 0; i < samples.Length; i++)
                samples[i] = 2 * Math.Cos(2 * Math.PI * 50 * i / 1000.0 + 0.5);
            // 1000 samples at 1 kHz hold exactly 50 cycles, so the 50 Hz bin is exact.
            var (amplitude, phase) = GoertzelFilter.Compute(samples, samples.Length, 50, 1000);
            Assert.Equal(2, amplitude, 6);
            Assert.Equal(0.5, phase, 6);
        }
    }
}

/*
 * Feeds each analysis service synthetic channels with known content (sines, ramps, constants, a
 * square-wave tacho) built by Channel, or TDMS files written by TdmsTestFile, and checks the
 * results against values worked out by hand. Signal lengths and rates are chosen so that
 * frequencies land exactly on FFT bins. The settings test shares the JSON file in ApplicationData
 * with the running application.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DataAnalysis.Services;
using Xunit;

namespace Enterprise.Tests
{
    public class DataAnalysisServicesTests
    {
        /// <summary>
        /// A fixed start keeps every timestamp, and the times passed to range queries,
        /// reproducible.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 1, 1);

        /// <summary>n samples of f(t) at fs, timestamped from 2024-01-01.</summary>
        private static TdmsChannelData Channel(string name, double fs, int n, Func<double, double> f)
        {
            var values = new double[n];
            var times = new DateTime[n];
            // Sample i sits at t = i / fs. Its timestamp is i / fs seconds in ticks (1e7 per
            // second), worked out from i each time rather than by adding a step, so rounding never
            // builds up: at fs = 1024, sample 1 is 9765.625 ticks, which rounds to 9766.
            for (int i = 0; i < n; i++)
            {
                values[i] = f(i / fs);
                times[i] = T0.AddTicks((long)Math.Round(i * 1e7 / fs));
            }
            // Rate and count are set both on ChannelInfo and on the data itself, and LoadedSamples
            // equals TotalSamples, so the whole channel counts as loaded.
            return new TdmsChannelData
            {
                ChannelInfo = new TdmsChannelInfo { GroupName = "G", ChannelName = name, Unit = "g", SampleRate = fs, DataCount = n },
                Values = values, Timestamps = times, SampleRate = fs, StartTime = T0, TotalSamples = n, LoadedSamples = n
            };
        }

        private static double Sin(double hz, double t) => Math.Sin(2 * Math.PI * hz * t);

        /// <summary>
        /// OrderByDescending is stable, so on a tie the lowest index wins; count must be at least 1
        /// or First throws.
        /// </summary>
        private static int ArgMax(Func<int, double> value, int count) =>
            Enumerable.Range(0, count).OrderByDescending(value).First();

        private static string SampleTdms(string name)
        {
            string path = Path.Combine(TestEnvironment.NewFolder(name), "sample.tdms");
            // Saving in two segments means the loader has to join one channel's data across
            // segments.
            TdmsTestFile.Sample(T0).Save(path, segments: 2);
            return path;
        }

        [Fact]
        public void TdmsLoader_LoadFile_ListsGroupsAndChannels_AndMissingFileThrows()
        {
            using var loader = new TdmsLoaderService();
            var info = loader.LoadFile(SampleTdms("tdms-open"));

            // Three channels in two groups, one of them the Time channel, which must be flagged as
            // timestamps.
            Assert.Equal(2, info.GroupCount);
            Assert.Equal(3, info.ChannelCount);
            Assert.True(info.Channels.Single(c => c.ChannelName == "Time").IsTimestamp);
            var a = info.Channels.First(c => c.GroupName == "G" && c.ChannelName == "A");
            Assert.Equal(1000, a.SampleRate, 6);
            Assert.Equal("g", a.Unit);
            Assert.Equal("G / A", a.DisplayName);

            // A missing path throws FileNotFoundException rather than returning an empty result.
            Assert.Throws<FileNotFoundException>(() => loader.LoadFile(Path.Combine(TestEnvironment.Root, "missing.tdms")));
        }

        [Fact]
        public void TdmsLoader_ReadsSamplesAtAnOffset_AndBetweenTwoTimes()
        {
            using var loader = new TdmsLoaderService();
            var a = loader.LoadFile(SampleTdms("tdms-read")).Channels.First(c => c.GroupName == "G" && c.ChannelName == "A");

            // Channel A holds each sample's own index, at 1 ms steps, so reading 100 samples from
            // offset 500 must give 500 to 599 and times from 0.5 s to 0.599 s.
            var data = loader.LoadChannelData(a, 100, 500);
            Assert.Equal(Enumerable.Range(500, 100).Select(i => (double)i), data.Values);
            Assert.Equal(T0.AddSeconds(0.5), data.Timestamps[0]);
            Assert.Equal(T0.AddSeconds(0.599), data.Timestamps[99]);

            // Both ends are included: 0.2 s to 0.3 s covers samples 200 to 300, which is 101
            // values.
            var range = loader.LoadChannelDataRange(a, T0.AddSeconds(0.2), T0.AddSeconds(0.3));
            Assert.Equal(Enumerable.Range(200, 101).Select(i => (double)i), range.Values);

            // A range past the first 500 000 samples of a longer channel.
            string path = Path.Combine(TestEnvironment.NewFolder("tdms-long"), "long.tdms");
            new TdmsTestFile().Group("L").Channel("L", "B", Enumerable.Range(0, 600000).Select(i => (double)i).ToArray(),
                ("wf_increment", 0.001), ("wf_start_time", T0)).Save(path);
            var b = loader.LoadFile(path).Channels.Single();
            // At 1 ms per sample, 550 s is sample 550000 and 550.0105 s falls at 550010.5, so the
            // last whole sample is 550010 and eleven values come back; the half-sample end shows
            // the end time is not rounded up.
            Assert.Equal(Enumerable.Range(550000, 11).Select(i => (double)i),
                loader.LoadChannelDataRange(b, T0.AddSeconds(550), T0.AddSeconds(550.0105)).Values);
        }

        [Fact]
        public void Statistics_WholeAndRange_AndCsvExport()
        {
            double[] data = { 1, -3, 2, 0 };
            // At 1 Hz, t is exactly the sample index, so Math.Round(t) picks the matching array
            // entry.
            var channel = Channel("A", 1, 4, t => data[(int)Math.Round(t)]);
            var service = new StatisticsService();

            var all = service.ComputeStatistics(channel);
            // Mean is (1 - 3 + 2 + 0) / 4 = 0, RMS is sqrt((1 + 9 + 4 + 0) / 4) = sqrt(3.5), and
            // peak-to-peak is 2 - (-3) = 5.
            Assert.Equal(4, all.SampleCount);
            Assert.Equal(-3, all.Min);
            Assert.Equal(2, all.Max);
            Assert.Equal(0, all.Mean, 12);
            Assert.Equal(Math.Sqrt(3.5), all.Rms, 12);
            Assert.Equal(5, all.PeakToPeak);

            // Samples at 1 s and 2 s are -3 and 2, both bounds are included, so there are two
            // samples with mean -0.5; both the bounds and those two samples are 1 s apart.
            var range = service.ComputeStatisticsForRange(channel, T0.AddSeconds(1), T0.AddSeconds(2));
            Assert.Equal(2, range.SampleCount);
            Assert.Equal(-0.5, range.Mean, 12);
            Assert.Equal(TimeSpan.FromSeconds(1), range.Duration);

            string path = Path.Combine(TestEnvironment.NewFolder("stats"), "stats.csv");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // French formatting writes decimals with a comma, so an export that used the current
            // culture would split values such as -0,5 into extra fields; the original culture is
            // restored in finally so other tests are not affected.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            try { service.ExportToCsv(new[] { all, range }, path); }
            finally { CultureInfo.CurrentCulture = culture; }
            string[] lines = File.ReadAllLines(path);
            // One header line and one line for each statistics result, each with the 13 columns of
            // the header.
            Assert.Equal(3, lines.Length);
            Assert.All(lines, line => Assert.Equal(13, line.Split(',').Length));
            Assert.Equal("Channel,Group,Unit,Samples,Min,Max,Mean,RMS,Peak-to-Peak,StdDev,RangeStart,RangeEnd,Duration", lines[0]);
            Assert.StartsWith("A,G,g,4,", lines[1]);
            Assert.StartsWith("A,G,g,2,", lines[2]);
        }

        [Theory]
        [InlineData(FftWindowType.Rectangular)]
        [InlineData(FftWindowType.Hann)]
        public void Fft_SineAt64Hz_PeaksAt64HzWithItsAmplitude(FftWindowType window)
        {
            // 512 samples at 1024 Hz give 2 Hz bins, and 64 Hz is exactly bin 32 (32 whole
            // cycles), so nothing leaks into nearby bins. Amplitude 2 must come back under Hann as
            // well, so the window's gain has to be corrected.
            var channel = Channel("A", 1024, 512, t => 2 * Sin(64, t));
            var spectrum = new FftService().ComputeFFT(channel, null, null, window);
            var peak = spectrum.OrderByDescending(p => p.Amplitude).First();
            Assert.Equal(64, peak.FrequencyHz, 0.01);
            Assert.Equal(2, peak.Amplitude, 3);
        }

        [Fact]
        public void Spectrogram_SineAt64Hz_Gives31StepsPeakingAt64Hz()
        {
            // Windows of 256 moved by 128 over 4096 samples give (4096 - 256) / 128 + 1 = 31
            // steps; with 256-point windows at 1024 Hz the bins are 4 Hz wide, and 64 Hz is bin
            // 16.
            var channel = Channel("A", 1024, 4096, t => Sin(64, t));
            var result = new SpectrogramService().Compute(channel, 256, 128, FftWindowType.Hann);
            Assert.Equal(31, result.TimeAxis.Length);
            for (int step = 0; step < result.TimeAxis.Length; step++)
                Assert.Equal(64, result.FreqAxis[ArgMax(k => result.Amplitudes[step, k], result.FreqAxis.Length)], 0.01);
        }

        [Fact]
        public void Envelope_AmModulatedCarrier_DemodulatesToModulationFrequency()
        {
            // A 200 Hz carrier whose envelope is 1 + 0.5·cos(2π·10·t), so after demodulation there
            // is a 0.5 line at 10 Hz on top of a constant.
            Func<double, double> am = t => (1 + 0.5 * Math.Cos(2 * Math.PI * 10 * t)) * Sin(200, t);
            var channel = Channel("A", 2048, 2048, am);
            var service = new EnvelopeService();
            var result = service.Compute(channel, 200, 100);
            // Only positive frequencies are searched, which leaves out the constant part of the
            // envelope at 0 Hz.
            int peak = ArgMax(k => result.DemodFreqAxis[k] > 0 ? result.DemodSpectrum[k] : 0, result.DemodSpectrum.Length);
            // 2048 samples at 2048 Hz is one second, which gives 1 Hz bins, so 10 Hz is exactly
            // one bin.
            Assert.Equal(10, result.DemodFreqAxis[peak], 0.01);
            Assert.Equal(0.5, result.DemodSpectrum[peak], 3);

            // 2049 samples are padded to 4096; the amplitude still scales by the real count.
            var padded = service.Compute(Channel("B", 2048, 2049, am), 200, 100);
            // Padding to 4096 at 2048 Hz gives 0.5 Hz bins, so 10.0 is still an exact axis value
            // for IndexOf; the wider tolerance allows for 2049 samples not spanning whole cycles.
            Assert.Equal(0.5, padded.DemodSpectrum[Array.IndexOf(padded.DemodFreqAxis, 10.0)], 0.02);

            // Zero for the last argument is rejected with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => service.Compute(channel, 200, 0));
        }

        [Fact]
        public void Campbell_ConstantSpeed_PeaksAtRunningSpeed_WithOrderLines_OrTimeAxisWithoutRpm()
        {
            // 2880 rpm is 48 revolutions per second, so the 48 Hz vibration is order 1 and order 2
            // falls at 96 Hz; with 256-point windows at 1024 Hz the bins are 4 Hz wide and 48 Hz
            // is bin 12.
            var vibration = Channel("Vib", 1024, 1024, t => Sin(48, t));
            var rpm = Channel("RPM", 1024, 1024, t => 2880);
            var service = new CampbellService();

            // The arguments ask for four time steps, checked below as rows 0 to 3, and two order
            // lines, read below as OrderLineY[0] and OrderLineY[1].
            var result = service.Compute(vibration, rpm, 4, 256, 2);
            Assert.True(result.HasRpmChannel);
            for (int w = 0; w < 4; w++)
            {
                Assert.Equal(48, result.FreqAxis[ArgMax(k => result.Amplitudes[w, k], result.FreqAxis.Length)], 0.01);
                Assert.Equal(48, result.OrderLineY[0][w], 0.01);
                Assert.Equal(96, result.OrderLineY[1][w], 0.01);
            }

            // Without an RPM channel the order lines are drawn against time, so their X values are
            // the time axis.
            var noRpm = service.Compute(vibration, null, 4, 256, 2);
            Assert.False(noRpm.HasRpmChannel);
            Assert.Equal(noRpm.TimeAxis, noRpm.OrderLineX[0]);
        }

        [Fact]
        public void OrderTracking_SecondOrderVibration_PeaksAtOrderTwo_AndNeedsEightSamplesPerRev()
        {
            // 3000 rpm is 50 revolutions per second, so the 100 Hz vibration is order 2.
            var vibration = Channel("Vib", 2048, 2622, t => Sin(100, t));
            var rpm = Channel("RPM", 2048, 2622, t => 3000);
            var service = new OrderTrackingService();

            var result = service.Compute(vibration, rpm, 8);
            Assert.Equal(2.0, result.Orders[ArgMax(k => result.Amplitudes[k], result.Orders.Length)], 6);

            // An RPM record that starts a second earlier adds nothing outside the overlap.
            var earlyRpm = Channel("RPM", 2048, 2622 + 2048, t => 3000);
            // Every timestamp is moved one second earlier, so the longer RPM record starts a
            // second before the vibration and still covers all of it; results must match the first
            // run within 1e-3.
            earlyRpm.Timestamps = earlyRpm.Timestamps.Select(t => t.AddSeconds(-1)).ToArray();
            Assert.Equal(result.Amplitudes, service.Compute(vibration, earlyRpm, 8).Amplitudes, (a, b) => Math.Abs(a - b) < 1e-3);

            // 4 for the last argument is rejected with ArgumentOutOfRangeException, while 8 was
            // accepted.
            Assert.Throws<ArgumentOutOfRangeException>(() => service.Compute(vibration, rpm, 4));
        }

        [Fact]
        public void Trend_MeanOverWindowsOfFour_AtWindowMidTimes_AndRejectsEmptyWindow()
        {
            // Values equal their time, 0 to 9. The expected means match windows 0–3, 2–5, 4–7 and
            // 6–9, which overlap by half; a window starting at 8 would not be full and gives no
            // point. Each point is stamped at its window's middle, for example 1.5 s for the
            // first.
            var channel = Channel("A", 1, 10, t => t);
            var service = new TrendService();

            var trend = service.ComputeTrend(channel, TrendMetric.Mean, 4, null, null);
            Assert.Equal(new[] { 1.5, 3.5, 5.5, 7.5 }, trend.Select(p => p.Value));
            Assert.Equal(new[] { 1.5, 3.5, 5.5, 7.5 }.Select(s => T0.AddSeconds(s)), trend.Select(p => p.Timestamp));

            // A window of zero samples is rejected with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => service.ComputeTrend(channel, TrendMetric.Mean, 0, null, null));
        }

        [Fact]
        public void Reprocessing_TachoAndVibration_GiveRpmRmsFrequencyAndBalanceAngle()
        {
            const double phase = 1.0;
            // The tacho is 0 for the first 50 ms of each 100 ms and 1 for the rest, so ten pulses
            // a second, which the test expects to read as 600 rpm. The vibration is a 10 Hz cosine
            // shifted by 1 radian.
            var tacho = Channel("Tacho", 1000, 4000, t => Math.Round(t * 1000) % 100 < 50 ? 0 : 1);
            var vibration = Channel("VibX", 1000, 4000, t => Math.Cos(2 * Math.PI * 10 * t + phase));
            // The names differ in case and include the lowercase group, yet must still find group
            // G's Tacho and VibX channels. A segment size of 1000 is one second at 1000 Hz, so
            // every series has four values.
            var config = new ReprocessingConfig
            {
                TachoChannelName = "g / TACHO", VibrationXChannelName = "g / vibx", SegmentSize = 1000,
                ComputeRpm = true, ComputeRms = true, ComputeBalanceAngle = true, ComputeDominantFrequency = true
            };
            double progress = 0;

            // The callback keeps the highest progress reported, which must reach exactly 1.0.
            var results = new ReprocessingService().Compute(new[] { tacho, vibration }, config, p => progress = Math.Max(progress, p));
            double[] Values(string name) => results.Single(r => r.ChannelName == name).Values;

            Assert.All(Values("RPM (computed)"), v => Assert.Equal(600, v, 0.5));
            // A unit cosine has RMS sqrt(0.5); the balance angle is the 1 radian phase in degrees,
            // about 57.3.
            Assert.All(Values("RMS_VibX (computed)"), v => Assert.Equal(Math.Sqrt(0.5), v, 3));
            Assert.All(Values("DominantFreq_VibX (computed)"), v => Assert.Equal(10, v, 0.5));
            Assert.All(Values("BalanceAngle_1x (computed)"), v => Assert.Equal(phase * 180 / Math.PI, v, 0.5));
            Assert.Equal(1.0, progress);
        }

        [Fact]
        public void Settings_DefaultsWithoutFile_RoundTrip_CorruptFileGivesDefaults_NullThrows()
        {
            var service = new DataAnalysisSettingsService();
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "DataAcquisition", "DataAnalysis_Settings.json");

            // Defaults are expected whenever the file is missing or unreadable. The last step
            // leaves the file corrupt, so a later run still sees defaults here.
            var defaults = service.Load();
            Assert.Equal(2, defaults.LineThickness);
            Assert.Equal(";", defaults.CsvSeparator);
            Assert.Equal("Light", defaults.Theme);

            service.Save(new DataAnalysisSettings { LineThickness = 5, Theme = "Dark", CsvSeparator = "," });
            Assert.True(File.Exists(path));
            // A new instance makes the values come from the file rather than from anything the
            // saving instance holds.
            var loaded = new DataAnalysisSettingsService().Load();
            Assert.Equal(5, loaded.LineThickness);
            Assert.Equal("Dark", loaded.Theme);
            Assert.Equal(",", loaded.CsvSeparator);

            // Unreadable JSON gives defaults rather than an exception.
            File.WriteAllText(path, "{ not json");
            Assert.Equal(2, service.Load().LineThickness);

            // null! only silences the nullable warning, so the guard against null is what gets
            // exercised.
            Assert.Throws<ArgumentNullException>(() => service.Save(null!));
        }
    }
}

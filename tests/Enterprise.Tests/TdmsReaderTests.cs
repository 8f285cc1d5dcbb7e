using System;
using System.IO;
using System.Linq;
using NationalInstruments.Tdms;
using Xunit;

namespace Enterprise.Tests
{
    public class TdmsReaderTests
    {
        [Fact]
        public void TdmsFile_ReadsGroupsChannelsPropertiesAndDataAcrossSegments()
        {
            var start = new DateTime(2024, 5, 6, 7, 8, 9, 250);
            string path = Path.Combine(TestEnvironment.NewFolder("tdms-reader"), "sample.tdms");
            TdmsTestFile.Sample(start).Save(path, segments: 2);

            var file = new TdmsFile(path, new TdmsFileOptions(TdmsFileFormat.Auto, TdmsFileAccess.Read));
            Assert.Equal(new[] { "G", "H" }, file.GetChannelGroups().Select(g => g.Name));
            var g = file.GetChannelGroups()[0];
            Assert.Equal(new[] { "Time", "A" }, g.GetChannels().Select(c => c.Name));
            var a = g.GetChannels()[1];
            Assert.Equal("g", a.GetProperties()["unit_string"]!.GetValue());
            Assert.Equal(start, a.GetProperties()["wf_start_time"]!.GetValue());
            Assert.Null(a.GetProperties()["wf_dt"]);
            Assert.Equal(1000, a.DataCount);
            Assert.Equal(new object[] { 498.0, 499.0, 500.0, 501.0 }, a.GetData(498, 4));
            Assert.Equal(new object[] { 999.0 }, a.GetData(999, 10));
            Assert.Equal(start.AddMilliseconds(500), g.GetChannels()[0].GetData(500, 1)[0]);
            Assert.Equal(10, file.GetChannelGroups()[1].GetChannels()[0].DataCount);
            file.Close();
        }
    }
}

/*
 * Contract for channel statistics, computed over all data or a DateTime range, for one channel or
 * many, with results written to a CSV path; DataAnalysisModule registers StatisticsService as its
 * singleton implementation.
 */
using System;
using System.Collections.Generic;

namespace DataAnalysis.Services
{
    public interface IStatisticsService
    {
        ChannelStatistics ComputeStatistics(TdmsChannelData channelData);
        ChannelStatistics ComputeStatisticsForRange(TdmsChannelData channelData, DateTime rangeStart, DateTime rangeEnd);
        List<ChannelStatistics> ComputeAllChannels(IEnumerable<TdmsChannelData> channels);
        List<ChannelStatistics> ComputeAllChannelsForRange(IEnumerable<TdmsChannelData> channels, DateTime rangeStart, DateTime rangeEnd);
        void ExportToCsv(IEnumerable<ChannelStatistics> stats, string filePath);
    }
}

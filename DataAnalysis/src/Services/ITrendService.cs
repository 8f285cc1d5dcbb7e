/*
 * Defines trend metrics and a contract computing TrendResult items per sample window, within
 * nullable range bounds.
 */
using System;
using System.Collections.Generic;

namespace DataAnalysis.Services
{
    public enum TrendMetric { Rms, Mean, Peak }

    public interface ITrendService
    {
        IList<TrendResult> ComputeTrend(TdmsChannelData channel, TrendMetric metric,
            int windowSizeSamples, DateTime? rangeStart, DateTime? rangeEnd);
    }
}

/*
 * Contract turning a channel set and a ReprocessingConfig into VirtualChannelResult items,
 * reporting progress as double values through a callback.
 */
using System;
using System.Collections.Generic;

namespace DataAnalysis.Services
{
    public interface IReprocessingService
    {
        IList<VirtualChannelResult> Compute(
            IEnumerable<TdmsChannelData> allChannels,
            ReprocessingConfig config,
            Action<double> progressCallback);
    }
}

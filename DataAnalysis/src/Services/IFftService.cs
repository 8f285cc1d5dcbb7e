/*
 * Contract returning FftResult items for a channel, between nullable start and end times, using a
 * chosen window.
 */
using System.Collections.Generic;

namespace DataAnalysis.Services
{
    public interface IFftService
    {
        IList<FftResult> ComputeFFT(TdmsChannelData channel, System.DateTime? rangeStart, System.DateTime? rangeEnd, FftWindowType windowType);
    }
}

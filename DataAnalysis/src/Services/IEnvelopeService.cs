/*
 * Contract computing an EnvelopeResult for one channel around a frequency band.
 */
namespace DataAnalysis.Services
{
    public interface IEnvelopeService
    {
        EnvelopeResult Compute(TdmsChannelData channel, double centerHz, double bandwidthHz);
    }
}

/*
 * Contract computing an OrderTrackingResult from vibration and RPM data at a
 * samples-per-revolution rate.
 */
namespace DataAnalysis.Services
{
    public interface IOrderTrackingService
    {
        OrderTrackingResult Compute(TdmsChannelData vibration, TdmsChannelData rpm, int samplesPerRev);
    }
}

/*
 * Contract building a CampbellResult from vibration and RPM channel data.
 */
namespace DataAnalysis.Services
{
    public interface ICampbellService
    {
        CampbellResult Compute(TdmsChannelData vibration, TdmsChannelData rpmChannel,
            int numWindows, int fftSize, int numOrders);
    }
}

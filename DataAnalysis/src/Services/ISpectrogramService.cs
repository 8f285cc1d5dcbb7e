/*
 * Contract building a SpectrogramResult for one channel from FFT size, hop size and window type.
 */
namespace DataAnalysis.Services
{
    public interface ISpectrogramService
    {
        SpectrogramResult Compute(TdmsChannelData channel, int fftSize, int hopSize, FftWindowType windowType);
    }
}

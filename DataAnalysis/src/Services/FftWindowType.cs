/*
 * Names the window shapes the FFT and spectrogram contracts accept.
 */
namespace DataAnalysis.Services
{
    public enum FftWindowType
    {
        Rectangular,
        Hann,
        Hamming,
        Blackman
    }
}

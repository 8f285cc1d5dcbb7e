namespace DataAnalysis.Services
{
    /// <summary>
    /// One point of a single-sided amplitude spectrum.
    /// </summary>
    public class FftResult
    {
        public double FrequencyHz { get; set; }
        public double Amplitude   { get; set; }
        public string ChannelName { get; set; }
    }
}

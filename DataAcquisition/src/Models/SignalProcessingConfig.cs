namespace DataAcquisition.Models
{
    /// <summary>
    /// Which channel a chart series shows and how many samples its window holds.
    /// </summary>
    public class SignalProcessingConfig
    {
        public string ChannelName { get; set; } = "";
        public int WindowSize { get; set; }
    }
}

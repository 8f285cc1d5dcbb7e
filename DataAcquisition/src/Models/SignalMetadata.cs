using System;

namespace DataAcquisition.Models
{
    /// <summary>
    /// Unit and acquisition time of a signal.
    /// </summary>
    public class SignalMetadata
    {
        public string Unit { get; set; } = "";
        public DateTime AcquisitionTime { get; set; }
    }
}

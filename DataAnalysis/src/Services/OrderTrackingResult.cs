namespace DataAnalysis.Services
{
    /// <summary>Order tracking result container.</summary>
    public class OrderTrackingResult
    {
        public double[] Orders;            // order numbers
        public double[] Amplitudes;        // vibration amplitude at each order
        public double MaxOrder;             // maximum order found
        public double MeanRpm;              // mean RPM of the tracking channel
        public string VibrationChannel;     // name of the vibration channel used
        public string RpmChannel;           // name of the RPM reference channel used
    }
}

namespace DataAcquisition.Processing.Core
{
    /// <summary>
    /// Counts tacho pulses on rising threshold crossings and derives the speed from the last pulse period.
    /// </summary>
    public class PeakDetector
    {
        private readonly double _threshold;
        private readonly double _hysteresis;
        private bool _armed;
        private int _pulseCount;
        private double _lastPulseTime;
        private double _lastPeriod;

        /// <param name="threshold">Level whose rising crossing counts a pulse.</param>
        /// <param name="hysteresis">The detector re-arms once the signal falls below threshold − hysteresis.</param>
        /// <param name="name">Label of the detector.</param>
        public PeakDetector(double threshold, double hysteresis, string name)
        {
            _threshold = threshold;
            _hysteresis = hysteresis;
        }

        /// <summary>
        /// Feeds one sample; <paramref name="timeSeconds"/> is the sample time in seconds.
        /// </summary>
        public void AddSample(double value, double timeSeconds)
        {
            if (value < _threshold - _hysteresis)
            {
                _armed = true;
            }
            else if (_armed && value >= _threshold)
            {
                _armed = false;
                if (_pulseCount > 0)
                    _lastPeriod = timeSeconds - _lastPulseTime;
                _lastPulseTime = timeSeconds;
                _pulseCount++;
            }
        }

        /// <summary>
        /// 60 / (last pulse period × pulses per revolution); 0 before two pulses.
        /// </summary>
        public double GetCurrentRPM(int pulsesPerRevolution)
        {
            if (_pulseCount < 2 || _lastPeriod <= 0 || pulsesPerRevolution <= 0)
                return 0;
            return 60.0 / (_lastPeriod * pulsesPerRevolution);
        }
    }
}

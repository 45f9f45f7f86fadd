namespace SYLELIN.SDOCT.Calibration.PowerMeter
{
    public class UsbPowerMeterParameters
    {
        /// <summary>
        /// Default is 1 microwatt; a zero reading above this is rejected by SetZeroLevel.
        /// </summary>
        private double _zeroMaxValueWatts = 1e-6f;
        /// <summary>
        /// Zero must be less than this value in Watts
        /// </summary>
        public double ZeroMaxValueWatts
        {
            get { return _zeroMaxValueWatts; }
            set { _zeroMaxValueWatts = value; }
        }

        /// <summary>
        /// With the defaults, five readings 100 ms apart make each GetPower call take about half a
        /// second.
        /// </summary>
        private int _delayBetweenReadingsInMS = 100;
        /// <summary>
        /// Power is measured multiple times and average is taken.  This value is the delay in MS
        /// between readings.
        /// </summary>
        public int DelayBetweenReadingsInMS
        {
            get { return _delayBetweenReadingsInMS; }
            set { _delayBetweenReadingsInMS = value; }
        }

        /// <summary>
        /// Used as the divisor in GetPower, so zero gives a NaN or infinite result and a negative
        /// value makes GetPower return -0 minus the zero offset.
        /// </summary>
        private int _numPtsToAvg = 5;
        /// <summary>
        /// Power is measured multiple times and average is taken.  This value is the number
        /// of points to average.
        /// </summary>
        public int NumPtsToAverage
        {
          get { return _numPtsToAvg; }
          set { _numPtsToAvg = value; }
        }


        /// <summary>
        /// Compared with the whole days elapsed since the date the meter reports; a gap equal to
        /// this value still counts as calibrated.
        /// </summary>
        private int _numValidDetectorCalibrationDays = 365;
        /// <summary>
        /// Number of days in which a detector is valid.
        /// </summary>
        public int NumberValidDetectorCalibrationDays
        {
            get { return _numValidDetectorCalibrationDays;}
            set { _numValidDetectorCalibrationDays = value; }
        }

        private int _numValidPowerMeterCalibrationDays = 365;
        /// <summary>
        /// Number of days in which a power meter is valid.
        /// </summary>
        public int NumberValidPowerMeterCalibrationDays
        {
            get { return _numValidPowerMeterCalibrationDays; }
            set { _numValidPowerMeterCalibrationDays = value; }
        }

    }
}

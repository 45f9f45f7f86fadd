namespace SYLELIN.SDOCT.Calibration.PowerMeter
{
    /// <summary>
    /// Power Meter Factory
    /// Will detect the presence of a power meter and return
    /// it if available, if no power meter is available
    /// will return null
    /// </summary>
    internal class PowerMeterClassFactory
    {
        private static PowerMeterClassFactory _instance;
        /// <summary>
        /// Private so instances come only from the Instance property.
        /// </summary>
        private PowerMeterClassFactory()
        {
        }
        public static PowerMeterClassFactory Instance
        {
            get
            {
                // The field is cleared on every read, so each access builds a new factory object.
                _instance = null;
                if (_instance == null)
                {
                    _instance = new PowerMeterClassFactory();
                }
                return _instance;
            }
        }
        
        /// <summary>
        /// Returns a connected meter, or null when no meter connects; the stub is not returned from
        /// here.
        /// </summary>
        public IPMComm Create()
        {
            IPMComm powerMeter = new NewPortPMUsb();
            if (powerMeter.Connect())
            {
                return powerMeter;
            }
            else
            {
                return null;
            }

        }
    }
}

namespace SYLELIN.SDOCT.Calibration.PowerMeter
{
    public static class UsbPowerMeter
    {
        private static IPMComm _instance;
        /// <summary>
        /// Created lazily on first use; if no meter connects, Create returns null and the next
        /// access tries again.
        /// </summary>
        public static IPMComm Instance
        {
            get 
            {
                if (_instance == null)
                {
                    _instance = PowerMeterClassFactory.Instance.Create();
                }
                return _instance; 
            }
        }
        //Provide a mechanism to reconnect power meter in case power meter is disconnected during class life
        public static bool Reconnect()
        {
            // Call original connect method
            if (_instance != null)
                _instance = null;

            _instance = PowerMeterClassFactory.Instance.Create();
            
            if (_instance != null)
            {
                return true;
            }
            return false;
        }
    }
}

/*
 * A null-object power meter for when no USB meter is present. Every IPMComm member reports failure
 * and sets out values to 0.0 or an empty string, and all members except GetPower also log that no
 * meter was detected. Callers can use it through the same interface as the real meter: each bool
 * method returns false, GetPortId returns an empty string, and UsbPowerMeterDescription returns a
 * readable message. It holds no state and never talks to hardware, so its members can be called in
 * any order.
 */
namespace SYLELIN.SDOCT.Calibration.PowerMeter
{
    /// <summary>
    /// Stubbed power meter should be used when no USB power meter is detected
    /// </summary>
    internal class StubPowerMeter : IPMComm
    {
        /// <summary>
        /// The only member that writes no log, so polling it repeatedly adds nothing to the trace.
        /// </summary>
        public bool GetPower(out double Power)
        {
            Power = 0.0;
            return false;
        }

        /// <summary>
        /// Returns false, so IsInitialized and Initialize agree that nothing was configured.
        /// </summary>
        public bool Initialize(UsbPowerMeterParameters powerMeterParams)
        {
            Logger.Log.Info("Stub Power Meter, no power meter detected");
            return false;
        }

        public bool SetZeroLevel()
        {
            Logger.Log.Info("Stub Power Meter, no power meter detected");
            return false;
        }

        public bool DisableZeroLevel()
        {
            Logger.Log.Info("Stub Power Meter, no power meter detected");
            return false;
        }

        public bool GetZeroLevel(out double zeroLevel)
        {
            zeroLevel = 0.0;
            Logger.Log.Info("Stub PowerMeter, no power meter detected");
            return false;   
        }

        public bool IsInitialized()
        {
            Logger.Log.Info("Stub Power Meter, no power meter detected");
            return false;
        }

        public bool IsDetectorCalibrated()
        {
            Logger.Log.Info("Stub Power Meter, no power meter detected");
            return false;
        }

        public bool IsPowerMeterCalibrated()
        {
            Logger.Log.Info("Stub Power Meter, no power meter detected");
            return false;
        }

        public bool SetWavelength(string wavelength)
        {
            Logger.Log.Info("Stub Power Meter, no power meter detected");
            return false;
        }

        public bool SetDigitalFilterSetting(string setting)
        {
            Logger.Log.Info("Stub Power Meter, no power meter detected");
            return false;
        }

        public bool GetAttenuatorSN(out string sn)
        {
            sn = "";
            Logger.Log.Info("Stub Power Meter, no power meter detected");
            return false;
        }

        public bool GetDetectorSN(out string sn)
        {
            sn = "";
            Logger.Log.Info("Stub Power Meter, no power meter detected");
            return false;
        }

        public bool GetDetectorCalibrationDate(out string calibDate)
        {
            calibDate = "";
            Logger.Log.Info("Stub Power Meter, no power meter detected");
            return false;
        }

        public bool GetPowerMeterSN(out string sn)
        {
            sn = "";
            Logger.Log.Info("Stub Power Meter, no power meter detected");
            return false;
        }

        public bool GetPowerMeterCalibrationDate(out string calibDate)
        {
            calibDate = "";
            Logger.Log.Info("Stub Power Meter, no power meter detected");
            return false;
        }

        public bool GetFirmwareVersion(out string firmwareVersion)
        {
            firmwareVersion = "";
            Logger.Log.Info("Stub Power Meter, no power meter detected");
            return false;
        }

        /// <summary>
        /// Returns an empty string, unlike UsbPowerMeterDescription, which returns display text.
        /// </summary>
        public string GetPortId
        {
            get
            {
                Logger.Log.Info("Stub Power Meter, no power meter detected");
                return "";
            }
        }

        /// <summary>
        /// Reports failure even though there is nothing to release.
        /// </summary>
        public bool Terminate()
        {
            Logger.Log.Info("Stub Power Meter, no power meter detected");
            return false;
        }

        /// <summary>
        /// Never succeeds, so Connect and IsConnected both say that no meter is available.
        /// </summary>
        public bool Connect()
        {
            Logger.Log.Info("Stub Power Meter, no power meter detected");
            return false;
        }

        public bool IsConnected 
        {
            get
            {
                Logger.Log.Info("Stub Power Meter, no power meter detected");
                return false;
            }
        }

        /// <summary>
        /// The only member that returns a message meant for display instead of an empty value.
        /// </summary>
        public string UsbPowerMeterDescription 
        {
            get
            {
                Logger.Log.Info("Stub Power Meter, no power meter detected");
                return "No power meter detected";
            }
        }
    }
}

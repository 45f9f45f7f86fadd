/*
 * IComm is the internal transport surface (connect, terminate, raw text Write and Read) that
 * UsbComm implements. IPMComm is the public power-meter surface implemented by NewPortPMUsb and
 * the stub, and NewPortPMUsb gets its connection members from UsbComm. Most members return a
 * success flag and pass data back through out parameters.
 */
namespace SYLELIN.SDOCT.Calibration.PowerMeter
{

    internal interface IComm
    {
        //Destructor
        bool Terminate();

        //Communications
        bool Connect();
        /// <summary>
        /// Only on IComm; IPMComm has just the parameterless Connect, which selects the meter
        /// automatically.
        /// </summary>
        bool Connect(string port_Address);
        string GetPortId { get; }
        bool IsConnected { get; }
        bool Read(out string buffer);
        bool Write(string cmd);
    }

    public interface IPMComm
    {
        bool GetPower(out double Power);
        bool Initialize(UsbPowerMeterParameters Params);
        bool SetZeroLevel();
        bool GetZeroLevel(out double zeroLevel);
        bool DisableZeroLevel();
        bool IsInitialized();
        bool IsDetectorCalibrated();
        bool IsPowerMeterCalibrated();
        bool SetWavelength(string wavelength);
        bool SetDigitalFilterSetting(string setting);
        bool GetAttenuatorSN(out string sn);
        bool GetPowerMeterSN(out string sn);
        bool GetPowerMeterCalibrationDate(out string calibDate);
        bool GetDetectorSN(out string sn);
        bool GetDetectorCalibrationDate(out string calibDate);
        bool GetFirmwareVersion(out string firmwareVersion);
        string GetPortId { get; }
        bool Terminate();
        bool Connect();
        bool IsConnected { get; }
        string UsbPowerMeterDescription { get; }
    }

}

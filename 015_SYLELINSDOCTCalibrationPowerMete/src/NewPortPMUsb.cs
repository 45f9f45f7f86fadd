/*
 * Drives a USB optical power meter with text commands sent through the inherited Write and Read,
 * all addressed to the device ID that UsbComm.Connect picked, so a connection has to be made
 * first. Initialize pushes a fixed sequence of settings, and each one is checked by
 * CommandAndConfirm, which writes "cmd arg", queries "cmd?" and compares the integer reply.
 * GetPower averages several readings and subtracts the software offset in _zeroValue, which
 * SetZeroLevel captures and DisableZeroLevel clears. Identification replies are split on spaces to
 * get the serial, firmware and description. Calibration dates are parsed from fixed character
 * positions and checked against the day limits in UsbPowerMeterParameters.
 */
namespace SYLELIN.SDOCT.Calibration.PowerMeter
{
  using System;
  using System.Globalization;
  using System.Threading;
  using System.Linq;

  public class NewPortPMUsb : UsbComm, IPMComm
  {
    private const string ON = "1";
    private const string OFF = "0";

    private const string CmdReadPower = "PM:Power?";
    private const string CmdZeroLevel = "PM:ZeroVal";
    private const string CmdZeroLevelDisableArg= "0";
    private const string CmdReadZeroValue = "PM:ZeroVal?";
    private const string CmdAtten = "PM:ATT";
    private const string CmdAttenEnableArg = "1";
    private const string CmdAutoRange = "PM:AUTO";
    private const string CmdAutoRangeEnableArg = "1";
    private const string CmdZeroLevelEnable = "PM:ZEROSTORE";
    private const string CmdFilter = "PM:FILT";
    private const string CmdFilterDigitalArg = "2";
    private const string CmdDigitalFilterSetting = "PM:DIGITALFILTER";
    /// <summary>
    /// Not const: SetDigitalFilterSetting overwrites it, so a later Initialize sends the last value
    /// set rather than 10000.
    /// </summary>
    private string CmdDigitalFilterSettingArg = "10000";
    private const string CmdUnits = "PM:Units";
    private const string CmdUnitsWattsArg = "2";
    private const string CmdWavelength = "PM:Lambda";
    /// <summary>
    /// Not const: SetWavelength stores any caller string here, and a later Initialize re-sends that
    /// value.
    /// </summary>
    private string CmdWavelengthArg785nm = "0785";
    private const string CmdAcqMode = "PM:Mode";
    private const string CmdAcqModeContinuousArg = "0";
    /// <summary>
    /// Command and argument already joined; InitPowerMeterContinuousMeasure sends it without the
    /// confirm query that CommandAndConfirm adds.
    /// </summary>
    private const string CmdAcqModeContinuous = "PM:Mode 0";
    private const string CmdGetAttenuatorSN = "PM:ATTSN?";
    private const string CmdGetDetectorSN = "PM:DETSN?";
    private const string CmdGetDetectorCalibDate = "PM:CALDATE?";
    private const string CmdGetPowerMeterCalibDate = "PM:CAL:DATE?";
    private const string CmdGetIdentification = "*IDN?";

    /// <summary>
    /// Software zero offset subtracted from every GetPower result; 0 means no correction.
    /// </summary>
    private double _zeroValue = 0;
    /// <summary>
    /// Result of the latest Initialize; a failed confirm at any step leaves it false.
    /// </summary>
    private bool initialized = false;
    private UsbPowerMeterParameters _powerMeterParams;

    public NewPortPMUsb() :base()
    {
      // Defaults let GetPower and the calibration checks work before Initialize supplies real
      // parameters.
      _powerMeterParams = new UsbPowerMeterParameters();
    }

    public bool IsInitialized()
    {
        return initialized;
    }

    /// <summary>
    /// Parses the detector date reply as two day digits, a three-letter month and four year digits,
    /// then compares its age in whole days with NumberValidDetectorCalibrationDays.
    /// </summary>
    public bool IsDetectorCalibrated()
    {
        string _input;
        if (!GetDetectorCalibrationDate(out _input))
        {
            Logger.Log.Warn("Failed to read detector calibration date.");
            return false;
        }

        // The reply needs at least nine characters; a shorter one throws here, and this method
        // does not catch it.
        string day = _input[0].ToString(CultureInfo.InvariantCulture) + _input[1].ToString(CultureInfo.InvariantCulture);
        string month = _input[2].ToString(CultureInfo.InvariantCulture) + _input[3].ToString(CultureInfo.InvariantCulture) + _input[4].ToString(CultureInfo.InvariantCulture);
        string year = _input[5].ToString(CultureInfo.InvariantCulture) + _input[6].ToString(CultureInfo.InvariantCulture) + _input[7].ToString(CultureInfo.InvariantCulture) + _input[8].ToString(CultureInfo.InvariantCulture);
        // Convert.ToInt32 throws FormatException if the day or year characters are not digits.
        DateTime dateFromPowerMeter = new DateTime(Convert.ToInt32(year),ConvertMonthStringToInt(month),Convert.ToInt32(day));

        TimeSpan timeBetween = System.DateTime.Now.Subtract(dateFromPowerMeter);
        // TimeSpan.Days counts whole days, so with the default limit of 365 an age of 365 days and
        // some hours still passes, and 366 fails.
        if (timeBetween.Days > _powerMeterParams.NumberValidDetectorCalibrationDays)
        {
            Logger.Log.Warn("Detector Uncalibrated");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Same layout and parsing as IsDetectorCalibrated, checked against
    /// NumberValidPowerMeterCalibrationDays.
    /// </summary>
    public bool IsPowerMeterCalibrated()
    {
        string _input;
        if (!GetPowerMeterCalibrationDate(out _input))
        {
            Logger.Log.Warn("Failed to read power meter calibration date.");
            return false; ;
        }

        string day = _input[0].ToString(CultureInfo.InvariantCulture) + _input[1].ToString(CultureInfo.InvariantCulture);
        string month = _input[2].ToString(CultureInfo.InvariantCulture) + _input[3].ToString(CultureInfo.InvariantCulture) + _input[4].ToString(CultureInfo.InvariantCulture);
        string year = _input[5].ToString(CultureInfo.InvariantCulture) + _input[6].ToString(CultureInfo.InvariantCulture) + _input[7].ToString(CultureInfo.InvariantCulture) + _input[8].ToString(CultureInfo.InvariantCulture);
        DateTime dateFromPowerMeter = new DateTime(Convert.ToInt32(year), ConvertMonthStringToInt(month), Convert.ToInt32(day));

        TimeSpan timeBetween = System.DateTime.Now.Subtract(dateFromPowerMeter);
        if (timeBetween.Days > _powerMeterParams.NumberValidPowerMeterCalibrationDays)
        {
            Logger.Log.Info("Power Meter Uncalibrated");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Sends the read command and reads one reply per sample, NumPtsToAverage times, then returns
    /// the mean minus _zeroValue. For example, 5 samples summing to 5.0e-6 with a zero of 2.0e-7
    /// give 1.0e-6 - 2.0e-7 = 8.0e-7.
    /// </summary>
    public bool GetPower(out double result)
    {
      double _powerAvg = 0.0;
      int numPtsToAvg = _powerMeterParams.NumPtsToAverage;
      int delayInMS = _powerMeterParams.DelayBetweenReadingsInMS;

      string _input = "999.99";
      // result stays 999.99 on every false return.
      result = 999.99;
      try
      {
        // average 5 points taken at 100 ms delay...
        for (int iAcqNum=0;iAcqNum < numPtsToAvg;iAcqNum++)
        {
          // A failed write or read ends the whole average, and samples already taken are dropped.
          if (!this.Write(CmdReadPower))
          {
            return false;
          }
          if (!this.Read(out _input))
          {
            return false;
          }
          // Uses en-US number format so a decimal point is expected whatever the machine culture
          // is; a non-numeric reply throws and is caught below.
          _powerAvg += Double.Parse(_input, new CultureInfo("en-US"));
          System.Threading.Thread.Sleep(delayInMS);
        }

        // With NumPtsToAverage at 0 the loop does not run, 0.0/0 gives NaN, and true is still
        // returned.
        result = (_powerAvg / numPtsToAvg)-_zeroValue;

        return true;
      }
      catch (Exception ex)
      {
        Logger.Log.Error("Exception while attempting GetPower.",ex);
      }
      return false;
    }

    /// <summary>
    /// The Write result is not checked, so this returns true whether or not the command was sent.
    /// </summary>
    public bool InitPowerMeterContinuousMeasure()
    {
      // set acquisition mode to continuous
      this.Write(CmdAcqModeContinuous);

      return true;
    }

    /// <summary>
    /// Clears the old offset first so that GetPower returns a raw reading. That reading becomes the
    /// new zero only if it is at most ZeroMaxValueWatts, for example 4e-7 is kept and 2e-6 is
    /// rejected against the 1e-6 default. On either failure _zeroValue stays 0.
    /// </summary>
    public bool SetZeroLevel()
    {
      _zeroValue = 0.0;
      double zero=0.0;
      // Check Power level < zeroMaxValue
      bool bGetPowerRslt = GetPower(out zero);
      if (bGetPowerRslt)
      {
        if (zero > _powerMeterParams.ZeroMaxValueWatts)
        {
          Logger.Log.Warn("USB Power Meter Zeroed Incorrectly, intermediate power greater than ZeroMaxValueWatts");
          return false;
        }
      }
      else
      {
        Logger.Log.Warn("Unable to read power for Power Meter Zero Value");
        Logger.Log.Info("Zeroing disabled");
        _zeroValue = 0.0;
        return false;
      }
      _zeroValue = zero;
      Logger.Log.Info("Zeroing Enabled");
      Logger.Log.Info(string.Format(CultureInfo.InstalledUICulture, "Zero Value set to {0}", _zeroValue));
      return true;
    }

    /// <summary>
    /// Changes only the software offset; nothing is sent to the meter.
    /// </summary>
    public bool DisableZeroLevel()
    {
      _zeroValue = 0.0;
      return true;
    }

    /// <summary>
    /// Reports the software offset, not the meter's stored value, and always succeeds.
    /// </summary>
    public bool GetZeroLevel(out double zeroLevel)
    {
      zeroLevel = _zeroValue;
      return true;
    }

    /// <summary>
    /// Reads the meter's own stored zero value, then fails if the current power is above
    /// ZeroMaxValueWatts, the same test as SetZeroLevel.
    /// </summary>
    public bool ReadZeroValue(out double zeroLevel)
    {
        string _input = "999.99";
        zeroLevel = 999.99;
        try
        {
            if (!this.Write(CmdReadZeroValue))
            {
                return false;
            }
            if (!this.Read(out _input))
            {
                return false;
            }
            // zeroLevel keeps this parsed value even when the power check below then returns
            // false.
            zeroLevel = Double.Parse(_input, new CultureInfo("en-US"));
            // Check Power level < zeroMaxValue
            double zero = 0.0;
            // GetPower subtracts _zeroValue, so the power checked here is raw only while no
            // software zero is set.
            bool bGetPowerRslt = GetPower(out zero);
            if (bGetPowerRslt)
            {
                if (zero > _powerMeterParams.ZeroMaxValueWatts)
                {
                    Logger.Log.Warn("USB Power Meter Zeroed Incorrectly, intermediate power greater than MaxValueWatts");
                    return false;
                }
            }
            else
            {
                Logger.Log.Warn("Unable to read power for Power Meter Zero Value check");
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            Logger.Log.Error(" Exception while attempting GetPower.", ex);
        }
        return false;
    }

    /// <summary>
    /// A null argument keeps the current parameters. Each setting must confirm before the next is
    /// sent, and the first failure returns false and skips the rest.
    /// </summary>
    public bool Initialize(UsbPowerMeterParameters powerMeterParams)
    {
      if (powerMeterParams != null)
      {
        _powerMeterParams = powerMeterParams;
      }
      // Reset so that a failed re-initialization cannot leave an earlier true in place.
      initialized = false;

      Logger.Log.Info("Initialize PM, Nothing subtract from readings");
      // The assignment inside the condition records each step's outcome, so initialized ends true
      // only when every step, including the last, has confirmed.
      if (!(initialized=this.CommandAndConfirm(CmdZeroLevel, CmdZeroLevelDisableArg)))
      {
        return (initialized);
      }

      Logger.Log.Info("Initialize PM, Attenuator is ON");
      if (!(initialized=this.CommandAndConfirm(CmdAtten, CmdAttenEnableArg)))
      {
        return (initialized);
      }

      Logger.Log.Info("Initialize PM, Auto Ranger is ON");
      if (!(initialized=this.CommandAndConfirm(CmdAutoRange, CmdAutoRangeEnableArg)))
      {
        return (initialized);
      }

      Logger.Log.Info("Initialize PM, Will use Digital filter");
      if (!(initialized=this.CommandAndConfirm(CmdFilter, CmdFilterDigitalArg)))
      {
        return (initialized);
      }
      Logger.Log.Info("Initialize PM, Set up Digital filter = 10000");
      if (!(initialized=this.CommandAndConfirm(CmdDigitalFilterSetting, CmdDigitalFilterSettingArg)))
      {
        return (initialized);
      }
     
      Logger.Log.Info("Initialize PM, Set up Units = WATTS");

      if (!(initialized=this.CommandAndConfirm(CmdUnits, CmdUnitsWattsArg)))
      {
        return (initialized);
      }

      Logger.Log.Info("Initialize PM, When calculating power use 785 nm wave length");
      if (!(initialized=this.CommandAndConfirm(CmdWavelength, CmdWavelengthArg785nm)))
      {
        return (initialized);
      }

      Logger.Log.Info("Initialize PM, continuous acquisition mode");
      initialized = this.CommandAndConfirm(CmdAcqMode, CmdAcqModeContinuousArg);
      return initialized;
    }

    /// <summary>
    /// The string must parse as an Int16 in CommandAndConfirm, so "0785" is compared as 785. It
    /// stays stored even if confirmation fails.
    /// </summary>
    public bool SetWavelength(string wavelength)
    {
      CmdWavelengthArg785nm = wavelength;
      return this.CommandAndConfirm(CmdWavelength, CmdWavelengthArg785nm);
    }
    /// <summary>
    /// Values above 32767 overflow Int16 in CommandAndConfirm and throw instead of returning false.
    /// </summary>
    public bool SetDigitalFilterSetting(string setting)
    {
      CmdDigitalFilterSettingArg = setting;
      return this.CommandAndConfirm(CmdDigitalFilterSetting, CmdDigitalFilterSettingArg);
    }

    public bool GetAttenuatorSN(out string sn)
    {
          return this.Query(CmdGetAttenuatorSN, out sn); 
    }

    public bool GetDetectorSN(out string sn)
    {
        return this.Query(CmdGetDetectorSN, out sn);
    }

    public bool GetDetectorCalibrationDate(out string calibDate)
    {
            return this.Query(CmdGetDetectorCalibDate, out calibDate);
    }

    /// <summary>
    /// Returns the fifth space-separated field of the identification reply as-is, with any prefix
    /// inside that field.
    /// </summary>
    public bool GetPowerMeterSN(out string sn)
    {
        string returnString = "";
        if (!Query(CmdGetIdentification, out returnString))
        {
            sn = "";
            return false;
        }
        else
        {
            // input to method is expected to look like 
            // NEWPORT 1918-C V1.40 09/04/15 SN:12510004
            string[] split = returnString.Split(' ');
            // Split(' ') keeps empty entries, so a doubled space changes the field count and fails
            // this check.
            if (split.Length != 5)
            {
                sn = "";
                return false;
            }
            sn = split[4];
            return true;
        }
    }

    public bool GetPowerMeterCalibrationDate(out string calibDate)
    {
            return this.Query(CmdGetPowerMeterCalibDate, out calibDate);
    }

    /// <summary>
    /// Returns the third space-separated field of the identification reply; any count other than
    /// five fails.
    /// </summary>
    public bool GetFirmwareVersion(out string firmwareVersion)
    {
        string returnString = "";
        if(!Query(CmdGetIdentification, out returnString))
        {
            firmwareVersion = "";
            return false;
        }
        else
        {
            // input to method is expected to look like 
            // NEWPORT 1918-C V1.40 09/04/15 SN:12510004
            string[] split = returnString.Split(' ');
            if (split.Length != 5)
            {
                firmwareVersion = "";
                return false;
            }
            firmwareVersion = split[2];
            return true;
        }
    }
    /// <summary>
    /// Queries the meter on every read of the property and joins the first two fields; any failure
    /// gives an empty string.
    /// </summary>
    public string UsbPowerMeterDescription
    {
        get
        {
            string deviceDescription = "";
            if (!Query(CmdGetIdentification, out deviceDescription))
            {
                return "";
            }
            else
            {
                // input to method is expected to look like 
                // NEWPORT 1918-C V1.40 09/04/15 SN:12510004
                string[] split = deviceDescription .Split(' ');
                if (split.Length != 5)
                {
                    return "";
                }
                return split[0] + " " + split[1];
            }
        }
    }

    /// <summary>
    /// Writes "cmd arg", queries "cmd?", truncates the reply to int and compares it with the
    /// argument parsed as Int16. For example, PM:Lambda with 0785 and a reply of "785.0" gives 785
    /// == 785, so true. Both Write results are ignored, and a failed Read leaves "ERROR", which
    /// returns false. A non-numeric reply or argument throws out of this method.
    /// </summary>
    private bool CommandAndConfirm(string cmd, string cmdArg)
    {
      string sCMD = cmd + " " + cmdArg;
      string sQuery = cmd + "?";
      string sReply = "";
      Write(sCMD);
      Write(sQuery);
      Read(out sReply);
      if (sReply != "ERROR")
      {
        double dbExpResult = Convert.ToDouble(sReply, CultureInfo.InvariantCulture);
        int expResult = (int)dbExpResult;
        int intCmdArg = Convert.ToInt16(cmdArg);
        if (expResult == intCmdArg) return true;
      }
      return false;
    }

    /// <summary>
    /// True for any reply except the "ERROR" that Read leaves on failure; a failed Write shows up
    /// only through the Read that follows.
    /// </summary>
    private bool Query(string cmd, out string reply)
    {
      Write(cmd);
      Read(out reply);
      if (reply != "ERROR")
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Expects uppercase three-letter abbreviations; any other string maps to 1 instead of failing.
    /// </summary>
    private int ConvertMonthStringToInt(string month)
    {
      switch (month)
      {
        case "JAN": return 1;
        case "FEB": return 2;
        case "MAR": return 3;
        case "APR": return 4;
        case "MAY": return 5;
        case "JUN": return 6;
        case "JUL": return 7;
        case "AUG": return 8;
        case "SEP": return 9;
        case "OCT": return 10;
        case "NOV": return 11;
        case "DEC": return 12;
        default: return 1;
      }
    }
  }
}

// Example for 015 SYLELIN.SDOCT.Calibration.PowerMeter: connects to the USB power meter (the
// simulated Newport 1918-C of stubs/NewportUSB), sets it up and measures.
// Usage: mono PowerMeter.Example.exe
//   NEWPORT_USB_METERS=0 -> no meter: Instance is null, the example reconnects once.
//   NEWPORT_USB_METERS=2 -> the SelectPM dialog asks which meter to use (needs a display).
using System;
using System.Diagnostics;
using SYLELIN.SDOCT.Calibration.PowerMeter;

static class Program
{
    static int Main()
    {
        Trace.Listeners.Add(new ConsoleTraceListener());   // the library's log goes to Trace

        IPMComm pm = UsbPowerMeter.Instance;
        if (pm == null)
        {
            Console.WriteLine("No power meter connected; trying again.");
            if (!UsbPowerMeter.Reconnect()) return 1;
            pm = UsbPowerMeter.Instance;
        }
        Console.WriteLine("Connected: {0} on USB address {1}", pm.UsbPowerMeterDescription, pm.GetPortId);

        var parameters = new UsbPowerMeterParameters { DelayBetweenReadingsInMS = 20 };
        Console.WriteLine("Initialize: {0}", pm.Initialize(parameters));

        string meterSN, detectorSN, firmware, calDate;
        pm.GetPowerMeterSN(out meterSN);
        pm.GetDetectorSN(out detectorSN);
        pm.GetFirmwareVersion(out firmware);
        pm.GetPowerMeterCalibrationDate(out calDate);
        Console.WriteLine("Meter {0}, detector {1}, firmware {2}, calibrated {3}", meterSN, detectorSN, firmware, calDate);
        Console.WriteLine("Meter calibrated: {0}, detector calibrated: {1}", pm.IsPowerMeterCalibrated(), pm.IsDetectorCalibrated());

        // Zeroing needs the light blocked; in the simulation that is no incident power.
        string light = Environment.GetEnvironmentVariable("NEWPORT_USB_POWER_W");
        Environment.SetEnvironmentVariable("NEWPORT_USB_POWER_W", "0");
        double zero, power;
        Console.WriteLine("Set zero level (light blocked): {0}", pm.SetZeroLevel());
        pm.GetZeroLevel(out zero);
        Environment.SetEnvironmentVariable("NEWPORT_USB_POWER_W", light);
        Console.WriteLine("Zero level {0:E3} W", zero);
        if (pm.GetPower(out power)) Console.WriteLine("Power {0:E3} W", power);

        pm.Terminate();
        return 0;
    }
}

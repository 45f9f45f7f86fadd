/*
 * Tests the USB power meter against simulated meters set through environment variables: the meter
 * count, the reading in watts, and the detector and meter calibration dates. The constructor and
 * Dispose both terminate any current instance and clear those variables, so each test starts with
 * no meter. Connect sets the count and reconnects, after which UsbPowerMeter.Instance is the meter
 * under test. The tests cover initialization and wavelength rules, subtraction of the zero level,
 * the one-year calibration limit, identity strings, having no meter, and the dialog that picks
 * between two meters.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SYLELIN.SDOCT.Calibration.Common;
using SYLELIN.SDOCT.Calibration.PowerMeter;
using Xunit;

// The simulated meters are set through process environment variables and UsbPowerMeter is static:
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PowerMeterTests : IDisposable
{
    /// <summary>
    /// Every simulation variable the tests set; all are cleared so no value leaks into the next
    /// test.
    /// </summary>
    static readonly string[] Settings = { "NEWPORT_USB_METERS", "NEWPORT_USB_POWER_W", "NEWPORT_USB_DETECTOR_CALDATE", "NEWPORT_USB_METER_CALDATE" };
    /// <summary>
    /// A 1 ms delay between readings keeps measurements that average several readings quick.
    /// </summary>
    static readonly UsbPowerMeterParameters Fast = new UsbPowerMeterParameters { DelayBetweenReadingsInMS = 1 };

    /// <summary>
    /// xUnit creates a new instance per test, so this cleanup runs before each test and Dispose
    /// runs after it.
    /// </summary>
    public PowerMeterTests() { Dispose(); }

    public void Dispose()
    {
        // Instance is null when the last reconnect found no meter, hence the null-conditional
        // call.
        UsbPowerMeter.Instance?.Terminate();
        foreach (var s in Settings) Environment.SetEnvironmentVariable(s, null);
    }

    /// <summary>
    /// Fails the test at once if Reconnect reports false, so callers can use the returned meter
    /// directly.
    /// </summary>
    static IPMComm Connect(int meters)
    {
        Environment.SetEnvironmentVariable("NEWPORT_USB_METERS", meters.ToString());
        Assert.True(UsbPowerMeter.Reconnect());
        return UsbPowerMeter.Instance;
    }

    /// <summary>
    /// The invariant culture writes 2e-3 as "0.002" with a dot, whatever the machine's culture.
    /// </summary>
    static void Set(string name, object value) { Environment.SetEnvironmentVariable(name, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)); }

    static string DaysAgo(int days) { return DateTime.Today.AddDays(-days).ToString("yyyy-MM-dd"); }

    [Fact]
    public void ConnectsAndInitializes()
    {
        var pm = Connect(1);
        Assert.True(pm.IsConnected);
        Assert.Equal("1", pm.GetPortId);
        Assert.True(pm.Initialize(Fast));
        Assert.True(pm.IsInitialized());
        // With the meter initialized, it accepts the digital filter setting "5000".
        Assert.True(pm.SetDigitalFilterSetting("5000"));

        // The meter refuses 2000 nm; the refused wavelength is kept and makes the next Initialize fail.
        Assert.False(pm.SetWavelength("2000"));
        Assert.False(pm.Initialize(Fast));
        Assert.False(pm.IsInitialized());
        // The wavelength "0850", with its leading zero, is accepted and lets Initialize succeed
        // again.
        Assert.True(pm.SetWavelength("0850"));
        // Initialize also accepts null parameters.
        Assert.True(pm.Initialize(null));
    }

    [Fact]
    public void MeasuresPowerLessTheZeroLevel()
    {
        var pm = Connect(1);
        Assert.True(pm.Initialize(Fast));
        // The simulated light reading is 2 mW.
        Set("NEWPORT_USB_POWER_W", 2e-3);
        Assert.True(pm.GetPower(out var power));
        Assert.Equal(2e-3 + 5e-9, power, 12);        // average of five readings with ripple, plus the dark offset

        Assert.False(pm.SetZeroLevel());              // light on: more than ZeroMaxValueWatts
        Assert.True(pm.GetZeroLevel(out var zero));
        // The refused SetZeroLevel leaves the zero level at 0.
        Assert.Equal(0, zero);

        Set("NEWPORT_USB_POWER_W", 0);
        // With no light, the zero level becomes the 5e-9 W dark offset; later readings subtract
        // it, so 2e-3 + 5e-9 - 5e-9 = 2e-3.
        Assert.True(pm.SetZeroLevel());
        Assert.True(pm.GetZeroLevel(out zero));
        Assert.Equal(5e-9, zero, 15);
        Set("NEWPORT_USB_POWER_W", 2e-3);
        Assert.True(pm.GetPower(out power));
        Assert.Equal(2e-3, power, 12);

        // Disabling the zero level adds the dark offset back into the reading.
        Assert.True(pm.DisableZeroLevel());
        Assert.True(pm.GetPower(out power));
        Assert.Equal(2e-3 + 5e-9, power, 12);
    }

    [Fact]
    public void CalibrationExpiresAfterAYear()
    {
        var pm = Connect(1);
        // With no date variables set, both calibrations count as current.
        Assert.True(pm.IsDetectorCalibrated());
        Assert.True(pm.IsPowerMeterCalibrated());
        Set("NEWPORT_USB_DETECTOR_CALDATE", DaysAgo(400));
        Set("NEWPORT_USB_METER_CALDATE", DaysAgo(365));
        Assert.True(pm.GetDetectorCalibrationDate(out var date));
        // The date comes back as a two-digit day, a three-letter upper-case month and a four-digit
        // year, in invariant-culture month names.
        Assert.Equal(DateTime.Today.AddDays(-400).ToString("ddMMMyyyy", System.Globalization.CultureInfo.InvariantCulture).ToUpperInvariant(), date);
        Assert.False(pm.IsDetectorCalibrated());
        Assert.True(pm.IsPowerMeterCalibrated());     // exactly 365 days still counts
        // One day past a year, the meter calibration no longer counts.
        Set("NEWPORT_USB_METER_CALDATE", DaysAgo(366));
        Assert.False(pm.IsPowerMeterCalibrated());
    }

    [Fact]
    public void ReportsIdentity()
    {
        var pm = Connect(1);
        Assert.True(pm.GetPowerMeterSN(out var sn));
        // Identity strings of the first simulated meter; the second meter's serial number ends in
        // 5.
        Assert.Equal("SN:12510004", sn);
        Assert.True(pm.GetFirmwareVersion(out var fw));
        Assert.Equal("V1.40", fw);
        Assert.Equal("NEWPORT 1918-C", pm.UsbPowerMeterDescription);
        Assert.True(pm.GetDetectorSN(out sn));
        Assert.Equal("D12510004", sn);
        Assert.True(pm.GetAttenuatorSN(out sn));
        Assert.Equal("A12510004", sn);
    }

    [Fact]
    public void NoMeterGivesNullUntilReconnected()
    {
        // With zero meters, Reconnect fails and Instance stays null until a later reconnect finds
        // one.
        Set("NEWPORT_USB_METERS", 0);
        Assert.False(UsbPowerMeter.Reconnect());
        Assert.Null(UsbPowerMeter.Instance);
        Set("NEWPORT_USB_METERS", 1);
        Assert.True(UsbPowerMeter.Reconnect());
        Assert.True(UsbPowerMeter.Instance.IsConnected);
    }

    [Fact]
    public void TwoMetersAskTheUserWhichToUse()
    {
        string[] offered = null;
        // Runs on Application.Idle, which fires while the selection dialog's message loop waits,
        // and answers the dialog as a user would.
        EventHandler choose = (s, e) =>
        {
            var dialog = Application.OpenForms.OfType<SelectPM>().FirstOrDefault();
            // Idle can fire before the dialog is open or shown; the handler then returns and waits
            // for a later Idle.
            if (dialog == null || !dialog.Visible) return;
            var list = dialog.Controls.OfType<ListBox>().Single();
            offered = list.Items.Cast<string>().ToArray();
            // Index 1 picks port "2", the second meter in the list.
            list.SelectedIndex = 1;
            ((Button)dialog.AcceptButton).PerformClick();
        };
        // Hooked only for this test; the finally block unhooks it, so later tests never see an
        // automatic answer.
        Application.Idle += choose;
        try
        {
            var pm = Connect(2);
            Assert.Equal(new[] { "1", "2" }, offered);
            Assert.Equal("2", pm.GetPortId);
            Assert.True(pm.GetPowerMeterSN(out var sn));
            Assert.Equal("SN:12510005", sn);
        }
        finally { Application.Idle -= choose; }
    }
}

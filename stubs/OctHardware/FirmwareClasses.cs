// Stand-in for SYLELIN.SDOCT.FirmwareBridge.FirmwareClasses, the firmware parameter classes of the OCT scanner's
// firmware board (motor ranges, SLD limits, fixation display geometry). Plain data classes with the board's
// simulated defaults; Load reads "Section.Name=value" lines from a parameter file when it exists.
using System;
using System.Globalization;
using System.IO;

namespace SYLELIN.SDOCT.FirmwareBridge.FirmwareClasses
{
    public class MotorParameters
    {
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public int Default { get; set; }
        public int CountsPerTick { get; set; }
    }

    public class CRMotor : MotorParameters { public int PositionIn { get; set; } public int PositionOut { get; set; } }
    public class PMotor : MotorParameters { }
    public class RefArmMotor : MotorParameters { }
    public class OcularLensMotor : MotorParameters { public float CountsPerDiopter { get; set; } public float MinimumDiopters { get; set; } public float MaximumDiopters { get; set; } }
    public class SldParameters { public double MaximumCurrent { get; set; } public double DefaultCurrent { get; set; } }
    public class IrisIlluminationLed { public int DefaultIntensity { get; set; } }
    public class SdoctTcpIpAddress { public string Address { get; set; } public int Port { get; set; } }

    public class Fixation
    {
        public virtual int? BacklightIntensityOff { get; set; }
        public virtual int? BacklightIntensityOn { get; set; }
        public virtual int? BlinkPeriodMillisec { get; set; }
        public virtual float? ChinFixCoordinationVelocity { get; set; }
        public virtual float? ChinXMillimeterPerFixationXPixel { get; set; }
        public virtual float? ChinYMillimeterPerFixationYPixel { get; set; }
        public virtual int? FixationDisplayHeightPixels { get; set; }
        public virtual int? FixationDisplayWidthPixels { get; set; }
        public virtual float? FixationFOVScaleX { get; set; }
        public virtual float? FixationFOVScaleY { get; set; }
        public virtual int? SlewStepSizePixelsPerStep { get; set; }
        public virtual int? SlewVelocityMillisecPerStep { get; set; }
    }

}

namespace SYLELIN.SDOCT.FirmwareBridge
{
    using SYLELIN.SDOCT.FirmwareBridge.FirmwareClasses;

    public class FirmwareParameters
    {
        public FirmwareParameters()
        {
            ChinXMotor = new MotorParameters { Minimum = 0, Maximum = 20000, Default = 10000, CountsPerTick = 200 };
            ChinYMotor = new MotorParameters { Minimum = 0, Maximum = 20000, Default = 10000, CountsPerTick = 200 };
            ChinZMotor = new MotorParameters { Minimum = 0, Maximum = 20000, Default = 10000, CountsPerTick = 200 };
            CRMotor = new CRMotor { Minimum = 0, Maximum = 1000, Default = 0, CountsPerTick = 50, PositionIn = 900, PositionOut = 0 };
            PMotor = new PMotor { Minimum = 0, Maximum = 360, Default = 90, CountsPerTick = 4 };
            RefArmMotor = new RefArmMotor { Minimum = 0, Maximum = 40000, Default = 20000, CountsPerTick = 400 };
            OcularLensMotor = new OcularLensMotor { Minimum = 0, Maximum = 2400, Default = 1200, CountsPerTick = 40, CountsPerDiopter = 60, MinimumDiopters = -20, MaximumDiopters = 20 };
            LsloSld = new SldParameters { MaximumCurrent = 150, DefaultCurrent = 80 };
            OctSld = new SldParameters { MaximumCurrent = 200, DefaultCurrent = 120 };
            IrisIlluminationLed = new IrisIlluminationLed { DefaultIntensity = 128 };
            SdoctTcpIpAddress = new SdoctTcpIpAddress { Address = "127.0.0.1", Port = 0 };
            Fixation = new Fixation
            {
                BacklightIntensityOff = 0, BacklightIntensityOn = 100, BlinkPeriodMillisec = 500, ChinFixCoordinationVelocity = 1f,
                ChinXMillimeterPerFixationXPixel = 0.05f, ChinYMillimeterPerFixationYPixel = 0.05f,
                FixationDisplayHeightPixels = 240, FixationDisplayWidthPixels = 320, FixationFOVScaleX = 1f, FixationFOVScaleY = 1f,
                SlewStepSizePixelsPerStep = 4, SlewVelocityMillisecPerStep = 2
            };
        }

        public virtual MotorParameters ChinXMotor { get; set; }
        public virtual MotorParameters ChinYMotor { get; set; }
        public virtual MotorParameters ChinZMotor { get; set; }
        public virtual CRMotor CRMotor { get; set; }
        public virtual PMotor PMotor { get; set; }
        public virtual RefArmMotor RefArmMotor { get; set; }
        public virtual OcularLensMotor OcularLensMotor { get; set; }
        public virtual SldParameters LsloSld { get; set; }
        public virtual SldParameters OctSld { get; set; }
        public virtual IrisIlluminationLed IrisIlluminationLed { get; set; }
        public virtual SdoctTcpIpAddress SdoctTcpIpAddress { get; set; }
        public virtual Fixation Fixation { get; set; }

        /// <summary>Reads "Section.Property=value" lines (e.g. "RefArmMotor.Maximum=40000"); unknown lines are ignored.</summary>
        public virtual void Load(string fileName)
        {
            if (!File.Exists(fileName)) return;
            foreach (var raw in File.ReadAllLines(fileName))
            {
                var line = raw.Trim();
                int eq = line.IndexOf('='), dot = line.IndexOf('.');
                if (line.StartsWith("#") || eq < 0 || dot < 0 || dot > eq) continue;
                var section = GetType().GetProperty(line.Substring(0, dot));
                var target = section == null ? null : section.GetValue(this, null);
                var property = target == null ? null : target.GetType().GetProperty(line.Substring(dot + 1, eq - dot - 1));
                if (property == null) continue;
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                property.SetValue(target, Convert.ChangeType(line.Substring(eq + 1).Trim(), type, CultureInfo.InvariantCulture), null);
            }
        }
    }
}

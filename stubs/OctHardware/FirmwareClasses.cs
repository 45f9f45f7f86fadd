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
        // The constructor fills these fields, not the virtual properties, so that a subclass that overrides them
        // (the remote client's FirmwareParametersClient, whose members throw) is not called from here.
        MotorParameters _chinXMotor, _chinYMotor, _chinZMotor;
        CRMotor _cRMotor;
        PMotor _pMotor;
        RefArmMotor _refArmMotor;
        OcularLensMotor _ocularLensMotor;
        SldParameters _lsloSld, _octSld;
        IrisIlluminationLed _irisIlluminationLed;
        SdoctTcpIpAddress _sdoctTcpIpAddress;
        Fixation _fixation;

        public FirmwareParameters()
        {
            _chinXMotor = new MotorParameters { Minimum = 0, Maximum = 20000, Default = 10000, CountsPerTick = 200 };
            _chinYMotor = new MotorParameters { Minimum = 0, Maximum = 20000, Default = 10000, CountsPerTick = 200 };
            _chinZMotor = new MotorParameters { Minimum = 0, Maximum = 20000, Default = 10000, CountsPerTick = 200 };
            _cRMotor = new CRMotor { Minimum = 0, Maximum = 1000, Default = 0, CountsPerTick = 50, PositionIn = 900, PositionOut = 0 };
            _pMotor = new PMotor { Minimum = 0, Maximum = 360, Default = 90, CountsPerTick = 4 };
            _refArmMotor = new RefArmMotor { Minimum = 0, Maximum = 40000, Default = 20000, CountsPerTick = 400 };
            _ocularLensMotor = new OcularLensMotor { Minimum = 0, Maximum = 2400, Default = 1200, CountsPerTick = 40, CountsPerDiopter = 60, MinimumDiopters = -20, MaximumDiopters = 20 };
            _lsloSld = new SldParameters { MaximumCurrent = 150, DefaultCurrent = 80 };
            _octSld = new SldParameters { MaximumCurrent = 200, DefaultCurrent = 120 };
            _irisIlluminationLed = new IrisIlluminationLed { DefaultIntensity = 128 };
            _sdoctTcpIpAddress = new SdoctTcpIpAddress { Address = "127.0.0.1", Port = 0 };
            _fixation = new Fixation
            {
                BacklightIntensityOff = 0, BacklightIntensityOn = 100, BlinkPeriodMillisec = 500, ChinFixCoordinationVelocity = 1f,
                ChinXMillimeterPerFixationXPixel = 0.05f, ChinYMillimeterPerFixationYPixel = 0.05f,
                FixationDisplayHeightPixels = 240, FixationDisplayWidthPixels = 320, FixationFOVScaleX = 1f, FixationFOVScaleY = 1f,
                SlewStepSizePixelsPerStep = 4, SlewVelocityMillisecPerStep = 2
            };
        }

        public virtual MotorParameters ChinXMotor { get { return _chinXMotor; } set { _chinXMotor = value; } }
        public virtual MotorParameters ChinYMotor { get { return _chinYMotor; } set { _chinYMotor = value; } }
        public virtual MotorParameters ChinZMotor { get { return _chinZMotor; } set { _chinZMotor = value; } }
        public virtual CRMotor CRMotor { get { return _cRMotor; } set { _cRMotor = value; } }
        public virtual PMotor PMotor { get { return _pMotor; } set { _pMotor = value; } }
        public virtual RefArmMotor RefArmMotor { get { return _refArmMotor; } set { _refArmMotor = value; } }
        public virtual OcularLensMotor OcularLensMotor { get { return _ocularLensMotor; } set { _ocularLensMotor = value; } }
        public virtual SldParameters LsloSld { get { return _lsloSld; } set { _lsloSld = value; } }
        public virtual SldParameters OctSld { get { return _octSld; } set { _octSld = value; } }
        public virtual IrisIlluminationLed IrisIlluminationLed { get { return _irisIlluminationLed; } set { _irisIlluminationLed = value; } }
        public virtual SdoctTcpIpAddress SdoctTcpIpAddress { get { return _sdoctTcpIpAddress; } set { _sdoctTcpIpAddress = value; } }
        public virtual Fixation Fixation { get { return _fixation; } set { _fixation = value; } }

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

using System;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.SDOCT.FirmwareBridge;

namespace SYLELIN.OctEngine.Core.Lasers
{
    /// <summary>A super-luminescent diode (the OCT or the LSO light source).</summary>
    class Sld : ISld
    {
        readonly BoardSld _board;
        public Sld(BoardSld board) { _board = board; }

        public double CurrentActual { get { return _board.CurrentActual; } }
        public double CurrentSetPoint { get { return _board.CurrentSetpoint; } }
        /// <summary>A disabled SLD turns off and cannot be turned on.</summary>
        public bool Enable { get { return _board.Enabled; } set { _board.Enabled = value; if (!value) _board.Off(); } }
        public bool IsSafetyDisableJumperRemoved { get { return _board.SafetyJumperRemoved; } }
        public double Power { get { return _board.Power; } }
        public bool SldOff { get { return !_board.IsOn; } }
        /// <summary>Safe while off or within its current limit.</summary>
        public bool SldSafe { get { return !_board.IsOn || _board.CurrentActual <= _board.MaximumCurrent; } }
        public double Temperature { get { return _board.Temperature; } }

        public void On()
        {
            if (!Enable) throw new InvalidOperationException("The SLD is disabled.");
            _board.On();
        }

        public void Off() { _board.Off(); }

        /// <summary>Sets the drive current in mA; negative or above the SLD's maximum is refused.</summary>
        public void SetCurrent(double current)
        {
            if (current < 0 || current > _board.MaximumCurrent)
                throw new ArgumentOutOfRangeException("current", current, "SLD current must be within 0 and " + _board.MaximumCurrent + " mA.");
            _board.SetCurrent(current);
        }
    }
}

using System;
using System.Collections.Generic;
using SYLELIN.OctEngine.Core.Devices;

namespace SYLELIN.OctEngine.Core.Simulation
{
    /// <summary>
    /// The eye in front of the simulated instrument: the OCT signal is strongest when the reference arm matches the
    /// eye's length, the polarization paddles are aligned and the ocular lens is focused.
    /// </summary>
    static class SimulatedEye
    {
        static readonly Dictionary<MotorType, double[]> Optimum = new Dictionary<MotorType, double[]>
        {
            { MotorType.ReferenceArm, new[] { 23000.0, 5000 } },
            { MotorType.Polarization1, new[] { 135.0, 90 } },
            { MotorType.Polarization2, new[] { 225.0, 90 } },
            { MotorType.OcularLens, new[] { 1500.0, 700 } },
        };

        /// <summary>Gain 0.2..1 of the signal at the motors' current positions.</summary>
        public static Func<double> SignalGain(Dictionary<MotorType, IMotor> motors)
        {
            return () =>
            {
                double g = 1;
                foreach (var o in Optimum)
                {
                    IMotor m;
                    if (!motors.TryGetValue(o.Key, out m)) continue;
                    double d = (m.GetPosition() - o.Value[0]) / o.Value[1];
                    g *= Math.Exp(-d * d);
                }
                return 0.2 + 0.8 * g;
            };
        }
    }
}

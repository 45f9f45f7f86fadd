/*
 * Measures OCT signal strength and builds the engine's automatic adjustment operations on top of
 * that measurement. CreateOperations gives each Operation the same three inputs: a lambda that
 * reads the current motor dictionary, a lambda that reports whether the OCT camera is scanning,
 * and MeasureSignal as the scoring function. Each operation also gets its own count and motor set.
 * MeasureSignal attaches a handler to the OCT camera's ImageAcquired event and blocks until that
 * handler has scored one frame or the timeout runs out.
 */
using System;
using System.Threading;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Core.Operations;

namespace SYLELIN.OctEngine.Core.Controllers
{
    public abstract partial class OctEngineController
    {
        public IOperation AutoFocus { get { return _autoFocus; } }
        public IOperation AutoReferenceArm { get { return _autoReferenceArm; } }
        public IOperation AutoPolarization { get { return _autoPolarization; } }
        public IOperation AutoPolarization2 { get { return _autoPolarization2; } }
        public IOperation AutoPolarizationDual { get { return _autoPolarizationDual; } }
        public IOperation Optimize { get { return _optimize; } }
        public IOperation AutoPolarizationDualFullSweep { get { return _fullSweep; } }

        void CreateOperations()
        {
            // Lambdas rather than values, so every call reads the current Motors dictionary and
            // IsScanning state instead of what held when the operations were created.
            Func<System.Collections.Generic.Dictionary<MotorType, IMotor>> motors = () => Motors;
            Func<bool> ready = () => IsScanning;
            _autoFocus = new Operation("AutoFocus", motors, ready, MeasureSignal, 9, MotorType.OcularLens);
            _autoReferenceArm = new Operation("AutoReferenceArm", motors, ready, MeasureSignal, 11, MotorType.ReferenceArm);
            _autoPolarization = new Operation("AutoPolarization", motors, ready, MeasureSignal, 9, MotorType.Polarization1);
            _autoPolarization2 = new Operation("AutoPolarization2", motors, ready, MeasureSignal, 9, MotorType.Polarization2);
            _autoPolarizationDual = new Operation("AutoPolarizationDual", motors, ready, MeasureSignal, 9, MotorType.Polarization1, MotorType.Polarization2);
            // Same two polarization motors as AutoPolarizationDual, but with a count of 37 where
            // the other operations pass 9 or 11.
            _fullSweep = new Operation("AutoPolarizationDualFullSweep", motors, ready, MeasureSignal, 37, MotorType.Polarization1, MotorType.Polarization2);
            _optimize = new Operation("Optimize", motors, ready, MeasureSignal, 9, MotorType.ReferenceArm, MotorType.Polarization1, MotorType.Polarization2);
        }

        /// <summary>The mean brightness of the next OCT frame (0..255), or a TimeoutException when none comes in time.</summary>
        double MeasureSignal(int timeoutMs)
        {
            // The -1 start value lets the handler tell "not measured yet" apart from a real mean,
            // which is never negative.
            double signal = -1;
            using (var arrived = new ManualResetEvent(false))
            {
                int skip = 1;   // the first frame may have been taken before the motor settled
                EventHandler<AcquiredImageEventArgs> handler = (s, e) =>
                {
                    // Post-decrement lets only the second frame through: the first call sees 1 and
                    // returns, the next sees 0 and goes on. Once signal is set, later frames are
                    // ignored so the value cannot change after Set.
                    if (skip-- > 0 || signal >= 0) return;
                    long sum = 0;
                    foreach (var b in e.FrameData.PixelData) sum += b;
                    // Math.Max guards an empty frame, whose mean comes out as 0 instead of a
                    // division by zero. For example, pixels 10, 20, 30 give 60 / 3 = 20.
                    signal = sum / (double)Math.Max(1, e.FrameData.PixelData.Length);
                    arrived.Set();
                };
                // Detaching in finally keeps the handler from outliving the call, whether the wait
                // times out or not.
                _octCamera.ImageAcquired += handler;
                try
                {
                    if (!arrived.WaitOne(timeoutMs)) throw new TimeoutException("No OCT frame arrived within " + timeoutMs + " ms.");
                }
                finally { _octCamera.ImageAcquired -= handler; }
            }
            // Reached only after the event was set, so the value here is always a measured mean.
            return signal;
        }
    }
}

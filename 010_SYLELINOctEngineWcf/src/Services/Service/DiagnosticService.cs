/*
 * WCF service for connection diagnostics: echo, server time, clock sync, latency, artificial
 * delay, a client watchdog and host shutdown. Every operation except StopOrphanedService wraps its
 * work in a ServiceOperation lambda and runs it through BaseService.ExecuteOperation with the
 * calling method's name. The time operations read ConsistentClock.Now, and the host-level actions
 * go through static OctEngineHost methods. Because instancing is per call, no state survives
 * between operations.
 */
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Services.Host;
using SYLELIN.OctEngine.Wcf.Services.Utility;
using SYLELIN.SDOCT.CorecoBridge;
using SYLELIN.SDOCT.FirmwareBridge;
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
    /// <summary>
    /// PerCall creates a fresh service object for each request, and Multiple lets requests run at
    /// the same time. AddressFilterMode.Any accepts messages whatever their To address.
    /// IncludeExceptionDetailInFaults false keeps exception details out of the faults returned to
    /// clients.
    /// </summary>
    [ServiceBehavior(
       InstanceContextMode = InstanceContextMode.PerCall,
       ConcurrencyMode = ConcurrencyMode.Multiple,
       IncludeExceptionDetailInFaults = false,
       AddressFilterMode = AddressFilterMode.Any)]
    public class DiagnosticService : BaseService, IDiagnosticService
    {
        public DiagnosticService()
            : base("DiagnosticService")
        {
        }

        public int Echo(int echo)
        {
            ServiceOperation<int> serviceOperation = new ServiceOperation<int>(
                () =>
                {
                    return echo;
                });

            // The StackFrame is created in Echo itself, not inside the lambda, so the name passed
            // here is "Echo".
            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public void SynchronizeClock(string clientAddress)
        {
            ServiceOperation serviceOperation = new ServiceOperation(
                () =>
                {
                    // A new synchronizer is built for the given client address on every call;
                    // nothing is cached between calls.
                    ClockSynchronizer clockSynchronizer = new ClockSynchronizer(clientAddress);

                    clockSynchronizer.SynchronizeMaster();
                });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public DateTime Now()
        {
            ServiceOperation<DateTime> serviceOperation = new ServiceOperation<DateTime>(
                () =>
                {
                    return ConsistentClock.Now;
                });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public int Ping(DateTime clientTime)
        {
            ServiceOperation<int> serviceOperation = new ServiceOperation<int>(
                () =>
                {
                    // The difference is server now minus client time. Milliseconds is only the
                    // sub-second component, so a 1.35 s gap returns 350, and a negative gap gives
                    // a negative value.
                    TimeSpan timeSpan = ConsistentClock.Now.Subtract(clientTime);

                    return timeSpan.Milliseconds;
                });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public int Delay(int milliseconds)
        {
            ServiceOperation<int> serviceOperation =
                new ServiceOperation<int>(
                    () =>
                    {
                        // Blocks the request thread for the requested time, then returns the
                        // constant 1.
                        Thread.Sleep(milliseconds);
                        return 1;
                    });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public void StartWatchdog(string clientProcessName)
        {
            ServiceOperation serviceOperation = new ServiceOperation(
                () =>
                {
                    OctEngineHost.StartWatchdog(clientProcessName);
                });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public void StopOrphanedService()
        {
            // Called directly, not through ServiceOperation and ExecuteOperation like the other
            // operations here; true is passed to Shutdown.
            OctEngineHost.Shutdown(true);
        }
    }
}

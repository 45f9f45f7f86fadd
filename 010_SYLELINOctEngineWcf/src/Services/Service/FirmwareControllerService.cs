/*
 * WCF service that exposes a firmware controller to clients. Each operation looks up the engine
 * controller from OctEngineHost.Instance on every call and casts it with `as` to
 * IDiagnosticsController. It then reads or invokes members of that controller's FirmwareController
 * inside a ServiceOperation, which ExecuteOperation runs under the method's name. SubscribeEvent
 * looks up a session and attaches a new FirmwareControllerEventListener that forwards one event
 * type into that session's EventListener. Since instancing is per call, nothing is cached between
 * requests.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Managers;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Services.EventListeners;
using SYLELIN.OctEngine.Wcf.Services.Host;
using SYLELIN.SDOCT.CorecoBridge;
using SYLELIN.SDOCT.FirmwareBridge;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerCall,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = false)]
    public partial class FirmwareControllerService : BaseService, IFirmwareControllerService
    {
        /// <summary>
        /// The name passed to BaseService is the one it is given for this service.
        /// </summary>
        public FirmwareControllerService() : base("FirmwareControllerService")
        {
        }

        public void Enable(bool enable)
        {
            ServiceOperation serviceOperation = new ServiceOperation(
                () =>
                {
                    // `as` gives null when the engine controller does not implement
                    // IDiagnosticsController, and the member access on the next line would then
                    // throw inside the operation.
                    IDiagnosticsController diagnosticsController =
                        OctEngineHost.Instance.OctEngineController as IDiagnosticsController;

                    // Passes the client's flag straight through to the firmware controller.
                    diagnosticsController.FirmwareController.Enable(enable);
                });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public void StartPing()
        {
            ServiceOperation serviceOperation = new ServiceOperation(
                () =>
                {
                    IDiagnosticsController diagnosticsController =
                        OctEngineHost.Instance.OctEngineController as IDiagnosticsController;

                    // Ping start, stop and stop-pinging-only each forward to the matching
                    // FirmwareController method with no arguments.
                    diagnosticsController.FirmwareController.StartPing();
                });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public void StopPing()
        {
            ServiceOperation serviceOperation = new ServiceOperation(
                () =>
                {
                    IDiagnosticsController diagnosticsController =
                        OctEngineHost.Instance.OctEngineController as IDiagnosticsController;

                    diagnosticsController.FirmwareController.StopPing();
                });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public void StopPingingOnly()
        {
            ServiceOperation serviceOperation = new ServiceOperation(
                () =>
                {
                    IDiagnosticsController diagnosticsController =
                        OctEngineHost.Instance.OctEngineController as IDiagnosticsController;

                    // StopPingingOnly calls a different controller method from StopPing, so the
                    // two are not interchangeable.
                    diagnosticsController.FirmwareController.StopPingingOnly();
                });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public FirmwareCalibrationData GetCalibrationValues()
        {
            ServiceOperation<FirmwareCalibrationData> serviceOperation =
                new ServiceOperation<FirmwareCalibrationData>(
                    () =>
                    {
                        IDiagnosticsController diagnosticsController =
                            OctEngineHost.Instance.OctEngineController as IDiagnosticsController;

                        // The raw CalibrationValues are wrapped in a FirmwareCalibrationData
                        // object before they are returned to the client.
                        return new FirmwareCalibrationData(diagnosticsController.FirmwareController.CalibrationValues);
                    });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public string GetFirmwareVersion()
        {
            ServiceOperation<string> serviceOperation =
                new ServiceOperation<string>(
                    () =>
                    {
                        IDiagnosticsController diagnosticsController =
                            OctEngineHost.Instance.OctEngineController as IDiagnosticsController;

                        // The controller's string is returned as it is.
                        return diagnosticsController.FirmwareController.FirmwareVersion;
                    });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public string GetFpgaVersion()
        {
            ServiceOperation<string> serviceOperation =
                new ServiceOperation<string>(
                    () =>
                    {
                        IDiagnosticsController diagnosticsController =
                            OctEngineHost.Instance.OctEngineController as IDiagnosticsController;

                        return diagnosticsController.FirmwareController.FpgaVersion;
                    });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public bool GetIsInitialized()
        {
            ServiceOperation<bool> serviceOperation =
                new ServiceOperation<bool>(
                    () =>
                    {
                        IDiagnosticsController diagnosticsController =
                            OctEngineHost.Instance.OctEngineController as IDiagnosticsController;

                        // Reports the controller's own IsInitialized flag.
                        return diagnosticsController.FirmwareController.IsInitialized;
                    });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public bool GetIsNull()
        {
            ServiceOperation<bool> serviceOperation =
                new ServiceOperation<bool>(
                    () =>
                    {
                        IDiagnosticsController diagnosticsController =
                            OctEngineHost.Instance.OctEngineController as IDiagnosticsController;

                        // True when the engine has no firmware controller; unlike the other
                        // getters, this one reads FirmwareController without dereferencing it.
                        return diagnosticsController.FirmwareController == null;
                    });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public void SubscribeEvent(
            int sessionId,
            FirmwareControllerEventType eventType)
        {
            ServiceOperation serviceOperation = new ServiceOperation(
                () =>
                {
                    // Resolves the caller's session from the id it sent; the listener attaches to
                    // that session's EventListener.
                    Session session = SessionIndex.Instance.GetSession(sessionId);

                    IDiagnosticsController diagnosticsController =
                        OctEngineHost.Instance.OctEngineController as IDiagnosticsController;

                    // The new listener is not stored. It stays reachable through the handlers its
                    // constructor attaches to the controller's events. Each call adds another
                    // listener, so subscribing the same type twice forwards each matching event
                    // twice.
                    new FirmwareControllerEventListener(
                        session.EventListener,
                        diagnosticsController.FirmwareController,
                        eventType);
                });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public string GetFirmwareSelfTestError()
        {
            ServiceOperation<string> serviceOperation =
                new ServiceOperation<string>(
                    () =>
                    {
                        IDiagnosticsController diagnosticsController =
                            OctEngineHost.Instance.OctEngineController as IDiagnosticsController;

                        // Self-test error and warning are read as strings straight from the
                        // controller.
                        return diagnosticsController.FirmwareController.FirmwareSelfTestError;
                    });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public string GetFirmwareSelfTestWarning()
        {
            ServiceOperation<string> serviceOperation =
                new ServiceOperation<string>(
                    () =>
                    {
                        IDiagnosticsController diagnosticsController =
                            OctEngineHost.Instance.OctEngineController as IDiagnosticsController;

                        return diagnosticsController.FirmwareController.FirmwareSelfTestWarning;
                    });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public Single? GetFixationFOVScaleX()
        {
            ServiceOperation<Single?> serviceOperation =
                new ServiceOperation<Single?>(
                    () =>
                    {
                        IDiagnosticsController diagnosticsController =
                            OctEngineHost.Instance.OctEngineController as IDiagnosticsController;

                        // Nullable float is passed through unchanged, so a null scale reaches the
                        // client as null.
                        return diagnosticsController.FirmwareController.FixationFOVScaleX;
                    });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public Single? GetFixationFOVScaleY()
        {
            ServiceOperation<Single?> serviceOperation =
                new ServiceOperation<Single?>(
                    () =>
                    {
                        IDiagnosticsController diagnosticsController =
                            OctEngineHost.Instance.OctEngineController as IDiagnosticsController;

                        // Y scale, read the same way as the X scale above.
                        return diagnosticsController.FirmwareController.FixationFOVScaleY;
                    });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }
    }
}

/*
 * Exposes the fundus camera over WCF. Each call resolves the camera from the hosted engine
 * controller and runs the read inside ExecuteOperation, passing the method's own name from the
 * stack frame. The service keeps no state: PerCall gives every request a new instance, and
 * exception details are not sent to clients in faults.
 */
using System.Diagnostics;
using System.ServiceModel;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Services.Host;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = false)]
    public class FundusCameraService : BaseService, IFundusCameraService
    {
        public FundusCameraService()
            : base("FundusCameraService")
        {
        }

        /// <summary>
        /// The pixels go through the large data depot; the client pulls them with the manifest.
        /// </summary>
        public FrameDataData LastAcquiredFundusImage()
        {
            // The image is read only when the operation runs, and it is wrapped together with the
            // large data delivery depot.
            var operation = new ServiceOperation<FrameDataData>(() => new FrameDataData(GetInstance().LastAcquiredFundusImage(), LargeDataManager.Instance.LargeDataDeliveryDepot));
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public double GetScanHeightMM()
        {
            var operation = new ServiceOperation<double>(() => GetInstance().ScanHeightMm);
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public double GetScanWidthMM()
        {
            var operation = new ServiceOperation<double>(() => GetInstance().ScanWidthMm);
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        private static IFundusCamera GetInstance()
        {
            // This cast throws InvalidCastException, inside the operation, if the controller does
            // not implement IDiagnosticsController.
            var controller = (IDiagnosticsController)OctEngineHost.Instance.OctEngineController;
            return controller.CameraController.FundusCamera;
        }
    }
}

/*
 * Declares a WCF contract that returns the last fundus image as a FrameDataData object, along with
 * the scan height and width in millimetres.
 */
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface IFundusCameraService
    {
        [OperationContract]
        FrameDataData LastAcquiredFundusImage();

        [OperationContract]
        double GetScanHeightMM();

        [OperationContract]
        double GetScanWidthMM();
    }
}

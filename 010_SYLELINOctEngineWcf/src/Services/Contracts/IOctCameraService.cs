/*
 * Declares a WCF contract for the OCT camera: selecting a galvo table, reading and setting mirror
 * and swap scan flags, and fetching the last low-resolution fundus image and its size. It also
 * covers dispersion coefficients, acquisition and light-source state, HD averaging cancellation,
 * version and serial strings, and event subscriptions. No operation takes an instance id, so every
 * call addresses one camera.
 */
using System.ServiceModel;
using SYLELIN.SDOCT.CorecoBridge;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface IOctCameraService
    {
        #region IOctCameraService Members

        /// <summary>
        /// The table is chosen by GalvoTableIndex, and the active one can be read back by index or
        /// by name.
        /// </summary>
        [OperationContract]
        void ActivateTable(GalvoTableIndex galvoTable);

        [OperationContract]
        void ClearLastLoFReFo();

        /// <summary>
        /// The pattern offset returns as a TupleDoubleData object holding two doubles.
        /// </summary>
        [OperationContract]
        TupleDoubleData GetPatternOffsetMM();

        [OperationContract]
        GalvoTableIndex GetCurrentGalvoTableIndex();

        [OperationContract]
        string GetCurrentGalvoTableName();

        [OperationContract]
        double GetDispersionCoefficient1();

        /// <summary>
        /// The normal and enhanced-depth dispersion coefficients are read as separate doubles.
        /// </summary>
        [OperationContract]
        double GetDispersionCoefficient1EnhancedDepth();

        [OperationContract]
        FrameDataData GetLastLoReFoImage();

        [OperationContract]
        double GetLoReFoHeightMM();

        [OperationContract]
        double GetLoReFoWidthMM();

        /// <summary>
        /// The mirror X, mirror Y and swap flags each have their own Get/Set pair, so each is
        /// changed independently of the others.
        /// </summary>
        [OperationContract]
        bool GetMirrorScanX();

        [OperationContract]
        void SetMirrorScanX(bool mirrorScanX);

        [OperationContract]
        bool GetMirrorScanY();

        [OperationContract]
        void SetMirrorScanY(bool mirrorScanY);

        [OperationContract]
        bool GetSldReady();

        [OperationContract]
        bool GetSwapXY();

        [OperationContract]
        void SetSwapXY(bool swapXY);

        [OperationContract]
        void CancelHDAveraging();

        [OperationContract]
        string GetCameraDriverVersion();

        [OperationContract]
        bool GetIsAcquiring();

        [OperationContract]
        void SubscribeEvent(int sessionId, OctCameraEventType eventType);

        [OperationContract]
        void UnsubscribeEvent(int sessionId, OctCameraEventType eventType);

        [OperationContract]
        string CameraFpgaVersion();

        [OperationContract]
        string CameraSerialNumber();

        [OperationContract]
        string CameraApiVersion();

        /// <summary>
        /// Returns an int frame interval; the contract only reads this value.
        /// </summary>
        [OperationContract]
        int DisplayEveryNthFrame();

        [OperationContract]
        string SaperaVersion();

        #endregion
    }
}

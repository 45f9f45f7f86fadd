/*
 * Defines request-reply WCF operations that read and write one scan's data: its algorithm version,
 * frame size, frame count, pixel bytes and image settings, along with fast and slow B-scan slices
 * and single or subsampled frames. Every operation names its target with the same pair of
 * identifiers, an int acquisition id and a ScanDataInstanceId, so callers pass both on each call.
 * SessionMode.Allowed lets the binding either carry a session or not. Pixel data goes in as byte
 * arrays, but whole-scan pixel data comes back as a LargeDataManifest.
 */
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Utility;
using SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface IScanDataService
    {
        [OperationContract]
        string GetAlgorithmVersion(int acquisitionDataInstanceId, ScanDataInstanceId instanceId);

        [OperationContract]
        void SetAlgorithmVersion(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, string algorithmVersion);

        /// <summary>
        /// Frame data can be appended as a FrameDataData object, as a raw array with a byte count,
        /// as a range of an array, or as several frames from one range. WCF needs operation names
        /// to be unique within a contract, so each variant has its own name rather than an
        /// overload.
        /// </summary>
        [OperationContract]
        void AppendFrameDataFrameData(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, FrameDataData data);

        [OperationContract]
        void AppendFrameDataPixelData(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, byte[] pixelData, int numBytes);

        [OperationContract]
        void AppendFrameDataPixelDataSubset(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, byte[] pixelData, int startIndex, int length);

        [OperationContract]
        void AppendMultipleFrameData(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, byte[] pixelData, int startIndex, int length);

        [OperationContract]
        int GetFrameHeight(int acquisitionDataInstanceId, ScanDataInstanceId instanceId);

        [OperationContract]
        void SetFrameHeight(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int frameHeight);

        [OperationContract]
        int GetFrameWidth(int acquisitionDataInstanceId, ScanDataInstanceId instanceId);

        [OperationContract]
        void SetFrameWidth(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int frameWidth);

        [OperationContract]
        FrameDataData GetFastBScan(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int horizontalSlice, int bufferLength);

        [OperationContract]
        FrameDataData GetFrameData(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int frame);

        [OperationContract]
        FrameDataData GetFrameDataSubSampled(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int frame, int newWidth, int newHeight);

        [OperationContract]
        FrameDataData GetSlowBScan(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int verticalSlice, int bufferLength);

        [OperationContract]
        int GetNumberOfFrames(int acquisitionDataInstanceId, ScanDataInstanceId instanceId);

        [OperationContract]
        void SetNumberOfFrames(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int numberOfFrames);

        /// <summary>
        /// SetPixelData takes the bytes inline, but this read returns a LargeDataManifest from the
        /// LargeDataTransfer namespace instead of a byte array, so this call itself sends no pixel
        /// bytes back.
        /// </summary>
        [OperationContract]
        LargeDataManifest GetPixelData(int acquisitionDataInstanceId, ScanDataInstanceId instanceId);

        [OperationContract]
        void SetPixelData(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, byte[] pixelData);

        [OperationContract]
        int GetScanDepth(int acquisitionDataInstanceId, ScanDataInstanceId instanceId);

        [OperationContract]
        int GetScanHeight(int acquisitionDataInstanceId, ScanDataInstanceId instanceId);

        [OperationContract]
        int GetScanWidth(int acquisitionDataInstanceId, ScanDataInstanceId instanceId);

        [OperationContract]
        void SetFrames(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, byte[] frames, int numberOfFrames);

        [OperationContract]
        void SetImageLength(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int imageLength);

        /// <summary>
        /// This operation passes a whole ScanDataData in one call. Every type in this contract's
        /// signatures must be serializable by the WCF data contract serializer.
        /// </summary>
        [OperationContract]
        void SetMemberVariables(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, ScanDataData source);

        [OperationContract]
        ImageSettingsData GetSettings(int acquisitionDataInstanceId, ScanDataInstanceId instanceId);

        [OperationContract]
        void SetSettings(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, ImageSettingsData settings);

        [OperationContract]
        bool IsNull(int acquisitionDataInstanceId, ScanDataInstanceId instanceId);
    }
}

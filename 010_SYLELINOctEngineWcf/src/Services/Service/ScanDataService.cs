/*
 * Exposes one chosen ScanData object from the host's current acquisition data to WCF clients.
 * Every method resolves a ScanDataInstanceId to a live ScanData through GetInstance inside a
 * lambda. It wraps the lambda in a ServiceOperation and runs it through ExecuteOperation under the
 * method's own name. Small values go back directly. Frame results are built from buffers reserved
 * in the LargeDataManager delivery depot, and the block is released once the FrameDataData exists.
 * GetPixelData instead submits the whole pixel array to the depot and returns only the manifest.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Reflection;

using Microsoft.Win32;

using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Utility;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Host;
using System.Timers;
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
    /// <summary>
    /// PerCall builds a new service object for every request, so only static state such as _buffer
    /// outlives a call. Multiple lets requests run at the same time. With
    /// IncludeExceptionDetailInFaults false, exception details are kept out of the faults sent to
    /// clients.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = false)]
    public class ScanDataService : BaseService, IScanDataService
    {
        /// <summary>
        /// Static, so every per-call instance shares this one field. It starts empty and is only
        /// ever replaced by a larger array, in GetFrameDataSubSampled.
        /// </summary>
        static byte[] _buffer = new byte[0];

        public ScanDataService() : base("ScanDataService") { }
        #region ScanData access

        public string GetAlgorithmVersion(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            // The instance is resolved inside the lambda. A failure in GetInstance, such as the
            // NotImplementedException for an unmapped id, is therefore raised while
            // ExecuteOperation runs the operation, not before.
            var operation = new ServiceOperation<string>(() => { ScanData scanData = GetInstance(instanceId); return scanData.AlgorithmVersion; });
            // The StackFrame is created outside the lambda, so GetMethod names this contract
            // method, here GetAlgorithmVersion, and that name is what ExecuteOperation receives.
            // Every method below uses the same pattern.
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public void SetAlgorithmVersion(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, string algorithmVersion)
        {
            var operation = new ServiceOperation(() => { ScanData scanData = GetInstance(instanceId); scanData.AlgorithmVersion = algorithmVersion; });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public void AppendFrameDataFrameData(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, FrameDataData data)
        {
            // The wire-format FrameDataData is converted back to a core FrameData before ScanData
            // appends it.
            var operation = new ServiceOperation(() => { ScanData scanData = GetInstance(instanceId); scanData.AppendFrameData(data.ToFrameData()); });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public void AppendFrameDataPixelData(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, byte[] pixelData, int numBytes)
        {
            // Appends from a raw byte array, passing numBytes to ScanData together with the array.
            var operation = new ServiceOperation(() => { ScanData scanData = GetInstance(instanceId); scanData.AppendFrameData(pixelData, numBytes); });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public void AppendFrameDataPixelDataSubset(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, byte[] pixelData, int startIndex, int length)
        {
            // Passes startIndex and length so that ScanData appends only that slice of the array.
            var operation = new ServiceOperation(() => { ScanData scanData = GetInstance(instanceId); scanData.AppendFrameData(pixelData, startIndex, length); });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public void AppendMultipleFrameData(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, byte[] pixelData, int startIndex, int length)
        {
            // Calls AppendMultiFrameData rather than AppendFrameData, with the same array, start
            // and length arguments as the subset overload.
            var operation = new ServiceOperation(() => { ScanData scanData = GetInstance(instanceId); scanData.AppendMultiFrameData(pixelData, startIndex, length); });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public int GetFrameHeight(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            var operation = new ServiceOperation<int>(() => { ScanData scanData = GetInstance(instanceId); return scanData.FrameHeight; });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public void SetFrameHeight(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int frameHeight)
        {
            var operation = new ServiceOperation(() => { ScanData scanData = GetInstance(instanceId); scanData.FrameHeight = frameHeight; });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public int GetFrameWidth(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            var operation = new ServiceOperation<int>(() => { ScanData scanData = GetInstance(instanceId); return scanData.FrameWidth; });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public void SetFrameWidth(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int frameWidth)
        {
            var operation = new ServiceOperation(() => { ScanData scanData = GetInstance(instanceId); scanData.FrameWidth = frameWidth; });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public FrameDataData GetFastBScan(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int horizontalSlice, int bufferLength)
        {
            var operation = new ServiceOperation<FrameDataData>(() => {
                ScanData scanData = GetInstance(instanceId);

                // Reserves a depot block of bufferLength bytes, a size chosen by the caller.
                // ScanData writes the slice into block.Buffer, so the length has to cover that
                // slice. The other two arguments are passed as given.
                LargeDataBlock block = LargeDataManager.Instance.LargeDataDeliveryDepot.ReserveData(bufferLength, 40000, false);

                // ScanData fills the reserved buffer with the horizontal slice and returns it as a
                // FrameData.
                FrameData source = scanData.GetFastBScan(horizontalSlice, block.Buffer);
                // The wire-format result is built from the filled frame and is given the depot.
                FrameDataData fdd = new FrameDataData(source, LargeDataManager.Instance.LargeDataDeliveryDepot);

                // The block is disposed only after FrameDataData has been built from the frame in
                // its buffer. Moving Dispose above the constructor would hand it the buffer of a
                // block already released.
                block.Dispose();

                return fdd;
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public FrameDataData GetFrameData(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int frame)
        {
            var operation = new ServiceOperation<FrameDataData>(() => { 
                ScanData scanData = GetInstance(instanceId); 
                // No block is reserved here. ScanData supplies the frame itself, and FrameDataData
                // receives it together with the depot.
                return new FrameDataData(scanData.GetFrameData(frame), LargeDataManager.Instance.LargeDataDeliveryDepot); });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public FrameDataData GetFrameDataSubSampled(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int frame, int newWidth, int newHeight)
        {
            var operation = new ServiceOperation<FrameDataData>(() => {
                ScanData scanData = GetInstance(instanceId);
                if (_buffer.Length < newWidth * newHeight) { _buffer = new byte[newWidth * newHeight]; }

                // The block holds the subsampled size, newWidth * newHeight bytes, whatever the
                // full frame size is. For example, 512 by 128 reserves 65536 bytes.
                LargeDataBlock block = LargeDataManager.Instance.LargeDataDeliveryDepot.ReserveData(newWidth * newHeight, 40000, false);

                // ScanData resamples the frame to newWidth by newHeight into block.Buffer.
                // FrameDataData is then built from the result, before the block is released.
                FrameDataData fdd = new FrameDataData(scanData.GetFrameDataSubSampled(frame, newWidth, newHeight, block.Buffer), LargeDataManager.Instance.LargeDataDeliveryDepot);

                block.Dispose();

                return fdd;
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public FrameDataData GetSlowBScan(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int verticalSlice, int bufferLength)
        {
            var operation = new ServiceOperation<FrameDataData>(() => {
                ScanData scanData = GetInstance(instanceId);

                LargeDataBlock block = LargeDataManager.Instance.LargeDataDeliveryDepot.ReserveData(bufferLength, 40000, false);

                // Uses the same reserve, fill, wrap and release order as GetFastBScan, but
                // ScanData writes the vertical slice.
                FrameData source = scanData.GetSlowBScan(verticalSlice, block.Buffer);
                FrameDataData fdd = new FrameDataData(source, LargeDataManager.Instance.LargeDataDeliveryDepot);

                block.Dispose();

                return fdd;
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public int GetNumberOfFrames(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            var operation = new ServiceOperation<int>(() => { ScanData scanData = GetInstance(instanceId); return scanData.NumberOfFrames; });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public void SetNumberOfFrames(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int numberOfFrames)
        {
            var operation = new ServiceOperation(() => { ScanData scanData = GetInstance(instanceId); scanData.NumberOfFrames = numberOfFrames; });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public LargeDataManifest GetPixelData(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            var operation = new ServiceOperation<LargeDataManifest>(() => { 
                ScanData scanData = GetInstance(instanceId); 
                // Submits the whole PixelData array to the depot with its full length. The reply
                // carries the LargeDataManifest that SubmitData returns, not the pixel bytes.
                return LargeDataManager.Instance.LargeDataDeliveryDepot.SubmitData(scanData.PixelData, scanData.PixelData.Length, 40000, false); });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public void SetPixelData(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, byte[] pixelData)
        {
            // Assigns the caller's array to PixelData as it arrives.
            var operation = new ServiceOperation(() => { ScanData scanData = GetInstance(instanceId); scanData.PixelData = pixelData; });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public int GetScanDepth(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            var operation = new ServiceOperation<int>(() => { ScanData scanData = GetInstance(instanceId); return scanData.ScanDepth; });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public int GetScanHeight(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            var operation = new ServiceOperation<int>(() => { ScanData scanData = GetInstance(instanceId); return scanData.ScanHeight; });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public int GetScanWidth(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            var operation = new ServiceOperation<int>(() => { ScanData scanData = GetInstance(instanceId); return scanData.ScanWidth; });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public void SetFrames(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, byte[] frames, int numberOfFrames)
        {
            // numberOfFrames goes to ScanData.SetFrames together with the frames array.
            var operation = new ServiceOperation(() => { ScanData scanData = GetInstance(instanceId); scanData.SetFrames(frames, numberOfFrames); });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public void SetImageLength(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, int imageLength)
        {
            var operation = new ServiceOperation(() => { ScanData scanData = GetInstance(instanceId); scanData.SetImageLength(imageLength); });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public void SetMemberVariables(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, ScanDataData source)
        {
            // Converts the ScanDataData to a core ScanData and passes it to SetMemberVariables on
            // the resolved instance.
            var operation = new ServiceOperation(() => { ScanData scanData = GetInstance(instanceId); scanData.SetMemberVariables(source.ToScanData()); });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public ImageSettingsData GetSettings(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            var operation = new ServiceOperation<ImageSettingsData>(() => {
                ScanData scanData = GetInstance(instanceId);
                // Unlike the other getters, this returns null when the id resolves to no object,
                // instead of reading from it. LoReFoData with no acquisition data is one such
                // case.
                if (scanData == null) return null;
                return new ImageSettingsData(scanData.Settings); });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        public void SetSettings(int acquisitionDataInstanceId, ScanDataInstanceId instanceId, ImageSettingsData settings)
        {
            // AssignToImageSettings writes the values into the Settings object the ScanData
            // already holds. The Settings reference itself is not replaced.
            var operation = new ServiceOperation(() => { ScanData scanData = GetInstance(instanceId); settings.AssignToImageSettings(scanData.Settings); });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        #endregion // ScanData access

        public bool IsNull(int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            // Lets a client test for a missing object before calling members that read from it.
            // GetInstance is called directly here, not through a ServiceOperation.
            return GetInstance(instanceId) == null;
        }

        #region Instance Resolution

        /// <summary>
        /// Each id maps to one property path under the host's controller, cast to
        /// IOctHardwareController. The path is walked again on every call, so a client always
        /// reaches whatever object is currently stored there.
        /// </summary>
        private static ScanData GetInstance(ScanDataInstanceId instanceId)
        {
            switch (instanceId)
            {
                case ScanDataInstanceId.AcquisitionDataExternalFundusData:
                    return (OctEngineHost.Instance.OctEngineController as SYLELIN.OctEngine.Core.Controllers.IOctHardwareController).AcquisitionData.ExternalFundusData;
                case ScanDataInstanceId.AcquisitionDataFundusData:
                    return (OctEngineHost.Instance.OctEngineController as SYLELIN.OctEngine.Core.Controllers.IOctHardwareController).AcquisitionData.FundusData;
                case ScanDataInstanceId.AcquisitionDataOctDataCorrectedScanData:
                    return (OctEngineHost.Instance.OctEngineController as SYLELIN.OctEngine.Core.Controllers.IOctHardwareController).AcquisitionData.OctData.CorrectedScanData;
                case ScanDataInstanceId.AcquisitionDataOctDataCubeScanData:
                    return (OctEngineHost.Instance.OctEngineController as SYLELIN.OctEngine.Core.Controllers.IOctHardwareController).AcquisitionData.OctData.CubeScanData;
                case ScanDataInstanceId.AcquisitionDataOctDataEnhancedRasterScanData:
                    return (OctEngineHost.Instance.OctEngineController as SYLELIN.OctEngine.Core.Controllers.IOctHardwareController).AcquisitionData.OctData.EnhancedRasterScanData;
                case ScanDataInstanceId.AcquisitionDataOctDataHorizontalHighDefinitionScanData:
                    return (OctEngineHost.Instance.OctEngineController as SYLELIN.OctEngine.Core.Controllers.IOctHardwareController).AcquisitionData.OctData.HorizontalHighDefinitionScanData;
                case ScanDataInstanceId.AcquisitionDataOctDataMotionCorrectionScanData:
                    return (OctEngineHost.Instance.OctEngineController as SYLELIN.OctEngine.Core.Controllers.IOctHardwareController).AcquisitionData.OctData.MotionCorrectionScanData;
                case ScanDataInstanceId.AcquisitionDataOctDataNoiseScanData:
                    return (OctEngineHost.Instance.OctEngineController as SYLELIN.OctEngine.Core.Controllers.IOctHardwareController).AcquisitionData.OctData.NoiseScanData;
                case ScanDataInstanceId.AcquisitionDataOctDataOctEnfaceScanData:
                    return (OctEngineHost.Instance.OctEngineController as SYLELIN.OctEngine.Core.Controllers.IOctHardwareController).AcquisitionData.OctData.OctEnfaceScanData;
                case ScanDataInstanceId.AcquisitionDataOctDataRasterScanData:
                    return (OctEngineHost.Instance.OctEngineController as SYLELIN.OctEngine.Core.Controllers.IOctHardwareController).AcquisitionData.OctData.RasterScanData;
                case ScanDataInstanceId.AcquisitionDataOctDataVerticalHighDefinitionScanData:
                    return (OctEngineHost.Instance.OctEngineController as SYLELIN.OctEngine.Core.Controllers.IOctHardwareController).AcquisitionData.OctData.VerticalHighDefinitionScanData;
                case ScanDataInstanceId.AcquisitionDataFundusDataCirrusFormat:
                    return (OctEngineHost.Instance.OctEngineController as SYLELIN.OctEngine.Core.Controllers.IOctHardwareController).AcquisitionData.FundusDataCirrusFormat;
                case ScanDataInstanceId.AcquisitionDataLoReFoData:
                    // Only this case checks AcquisitionData, returning null when it is absent.
                    // IsNull and GetSettings report that null to the client.
                    if (null == (OctEngineHost.Instance.OctEngineController as SYLELIN.OctEngine.Core.Controllers.IOctHardwareController).AcquisitionData) return null;
                    return (OctEngineHost.Instance.OctEngineController as SYLELIN.OctEngine.Core.Controllers.IOctHardwareController).AcquisitionData.LoReFoData;
                case ScanDataInstanceId.AcquisitionDataLoReFoDataCirrusFormat:
                    return (OctEngineHost.Instance.OctEngineController as SYLELIN.OctEngine.Core.Controllers.IOctHardwareController).AcquisitionData.LoReFoDataCirrusFormat;
                case ScanDataInstanceId.AcquisitionDataOctDataOctScanData:
                    return (OctEngineHost.Instance.OctEngineController as SYLELIN.OctEngine.Core.Controllers.IOctHardwareController).AcquisitionData.OctData.OctScanData;
                default:
                    // Any id without a case throws NotImplementedException. A new
                    // ScanDataInstanceId value needs a case here before any method can use it.
                    throw new NotImplementedException();
            }
        }
        #endregion // Instance Resolution
    }
}

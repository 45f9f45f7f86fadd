/*
 * Presents en-face scan data through the OctEnfaceScanData type while keeping none of it locally.
 * The constructor builds a ScanDataClient for the acquisition data id, and each member forwards
 * its arguments and result to it. As a result, frame appends, frame and B-scan reads, dimensions,
 * pixel data and image settings behave as that client does, and disposing this object disposes the
 * client.
 */
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.OctSystem;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// En-face scan data whose state lives entirely in a ScanDataClient bound to
    /// ScanDataInstanceId.AcquisitionDataOctDataOctEnfaceScanData. Every override forwards to the client.
    /// </summary>
    public class OctEnfaceScanDataClient : OctEnfaceScanData
    {
        /// <summary>
        /// Assigned once in the constructor and never replaced; every member below relies on it.
        /// </summary>
        ScanDataClient _scanDataClient;

        /// <summary>
        /// Uses the parameterless base constructor, unlike the motion-correction and noise
        /// wrappers. A new ScanDataClient is made per instance.
        /// </summary>
        public OctEnfaceScanDataClient(ClientSession clientSession, int acquisitionDataInstanceId)
        {
            _scanDataClient = new ScanDataClient(clientSession, acquisitionDataInstanceId, ScanDataInstanceId.AcquisitionDataOctDataOctEnfaceScanData);
        }

        #region Overrides
        
        public override string AlgorithmVersion 
        {
            get { return _scanDataClient.AlgorithmVersion; } 
            set { _scanDataClient.AlgorithmVersion = value; } 
        }

        /// <summary>
        /// The appends pass arguments through as received; no check of numBytes, startIndex or
        /// length happens here.
        /// </summary>
        public override void AppendFrameData(FrameData data)
        {
            _scanDataClient.AppendFrameData(data);
        }

        public override void AppendFrameData(byte[] pixelData, int numBytes)
        {
            _scanDataClient.AppendFrameData(pixelData, numBytes);
        }

        public override void AppendFrameData(byte[] pixelData, int startIndex, int length)
        {
            _scanDataClient.AppendFrameData(pixelData, startIndex, length);
        }

        public override void AppendMultiFrameData(byte[] pixelData, int startIndex, int length)
        {
            // Forwards to the client's AppendMultiFrameData with the same three arguments.
            _scanDataClient.AppendMultiFrameData(pixelData, startIndex, length);
        }

        /// <summary>
        /// This is not an override, so it can only be called through a reference of this class's
        /// type.
        /// </summary>
        public void ResetObjectState()
        {
            _scanDataClient.ResetObjectState();
        }

        /// <summary>
        /// Only the client is disposed; base Dispose is not invoked here.
        /// </summary>
        public override void Dispose()
        {
            _scanDataClient.Dispose();
        }

        /// <summary>
        /// Each setter stores into the client, and each getter reads the client's current value.
        /// </summary>
        public override int FrameHeight
        {
            get { return _scanDataClient.FrameHeight; } 
            set { _scanDataClient.FrameHeight = value; } 
        }

        public override int FrameWidth
        {
            get { return _scanDataClient.FrameWidth; } 
            set { _scanDataClient.FrameWidth = value; } 
        }

        public override int FramesPerGroup
        {
            get { return _scanDataClient.FramesPerGroup; } 
            set { _scanDataClient.FramesPerGroup = value; } 
        }

        /// <summary>
        /// The caller's bScan buffer and slice index are passed on as given.
        /// </summary>
        public override FrameData GetFastBScan(int horizontalSlice, byte[] bScan)
        {
            return _scanDataClient.GetFastBScan(horizontalSlice, bScan);
        }

        public override FrameData GetFrameData(int frame)
        {
            return _scanDataClient.GetFrameData(frame);
        }

        public override FrameData GetFrameDataSubSampled(int frame, int newWidth, int newHeight)
        {
            return _scanDataClient.GetFrameDataSubSampled(frame, newWidth, newHeight);
        }

        public override int NumberOfFrames
        {
            get { return _scanDataClient.NumberOfFrames; } 
            set { _scanDataClient.NumberOfFrames = value; } 
        }

        /// <summary>
        /// The hash is the client's, so this wrapper's base state plays no part in it.
        /// </summary>
        public override int GetHashCode()
        {
            return _scanDataClient.GetHashCode();
        }

        public override FrameData GetSlowBScan(int verticalSlice, byte[] bScan)
        {
            return _scanDataClient.GetSlowBScan(verticalSlice, bScan);
        }

        public override byte[] PixelData
        {
            get { return _scanDataClient.PixelData; } 
            set { _scanDataClient.PixelData = value; } 
        }

        /// <summary>
        /// The scan dimensions are read-only here and are supplied by the client.
        /// </summary>
        public override int ScanDepth
        {
            get { return _scanDataClient.ScanDepth; }
        }

        public override int ScanHeight
        {
            get { return _scanDataClient.ScanHeight; }
        }

        public override int ScanWidth
        {
            get { return _scanDataClient.ScanWidth; }
        }

        public override void SetFrames(byte[] frames, int numberOfFrames)
        {
            _scanDataClient.SetFrames(frames, numberOfFrames);
        }

        public override void SetImageLength(int imageLength)
        {
            _scanDataClient.SetImageLength(imageLength);
        }

        /// <summary>
        /// The source goes to the client; this wrapper's base state is left as it is.
        /// </summary>
        public override void SetMemberVariables(ScanData source)
        {
            _scanDataClient.SetMemberVariables(source);
        }

        public override void UpdateFrom(IScanSettings scanSettings, IScanPatternProperties scanPatternProperties, IOCTFrameCollection item)
        {
            _scanDataClient.UpdateFrom(scanSettings, scanPatternProperties, item);
        }

        /// <summary>
        /// Optional values are filled in at the call site and then forwarded explicitly, so the
        /// client's own defaults do not take effect.
        /// </summary>
        public override void UpdateFrom(int frameCollectionNo, IScanSettings scanSettings, IScanPatternProperties scanPatternProperties, IOCTFrameCollection item, int[] spatialGroupOrder = null, bool flipData = false)
        {
            _scanDataClient.UpdateFrom(frameCollectionNo, scanSettings, scanPatternProperties, item, spatialGroupOrder, flipData);
        }

        /// <summary>
        /// Get and set both reach the client; this wrapper holds no ImageSettings itself.
        /// </summary>
        public override ImageSettings Settings
        {
            get { return _scanDataClient.Settings; }
            set { _scanDataClient.Settings = value; }
        }

        #endregion Overrides
    }
}

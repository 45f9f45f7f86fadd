/*
 * Presents an EnhancedRasterScanData whose members are all answered by a ScanDataClient bound to a
 * client session, so callers use the usual scan data API against that session. The constructor
 * builds the ScanDataClient from the session, the acquisition data instance id and a fixed
 * ScanDataInstanceId. Each override then forwards its arguments and returns the wrapped client's
 * result unchanged, and none of them calls into the base class.
 */
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services;
using SYLELIN.OctEngine.Wcf.Utility;
using SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer;

namespace SYLELIN.OctEngine.ConnectionManager
{
    public class EnhancedRasterScanDataClient : EnhancedRasterScanData
    {
        private ScanDataClient _scanDataClient;

        /// <summary>
        /// The 0 passed to the base is not read by any member here, since every member reads the
        /// wrapped client instead.
        /// </summary>
        public EnhancedRasterScanDataClient(ClientSession clientSession, int acquisitionDataInstanceId)
            : base(0)
        {
            // Created once and kept for the object's lifetime; every member below reaches the
            // session only through it.
            _scanDataClient = new ScanDataClient(clientSession, acquisitionDataInstanceId,
                ScanDataInstanceId.AcquisitionDataOctDataEnhancedRasterScanData);
        }

        /// <summary>
        /// Reads and writes go straight to the wrapped client, with nothing stored locally, so a
        /// value set here is only as durable as the client makes it.
        /// </summary>
        public override string AlgorithmVersion
        {
            get { return _scanDataClient.AlgorithmVersion; }

            set { _scanDataClient.AlgorithmVersion = value; }
        }

        public override void AppendFrameData(FrameData data)
        {
            _scanDataClient.AppendFrameData(data);
        }

        public override void AppendFrameData(byte[] pixelData, int numBytes)
        {
            _scanDataClient.AppendFrameData(pixelData, numBytes);
        }

        /// <summary>
        /// startIndex and length are passed on as given; this class does no range checking.
        /// </summary>
        public override void AppendFrameData(byte[] pixelData, int startIndex, int length)
        {
            _scanDataClient.AppendFrameData(pixelData, startIndex, length);
        }

        /// <summary>
        /// Forwarded unchanged; how several frames in one buffer are split is left to the wrapped
        /// client.
        /// </summary>
        public override void AppendMultiFrameData(byte[] pixelData, int startIndex, int length)
        {
            _scanDataClient.AppendMultiFrameData(pixelData, startIndex, length);
        }

        /// <summary>
        /// Disposes only the wrapped client; no base Dispose runs here.
        /// </summary>
        public override void Dispose()
        {
            _scanDataClient.Dispose();
        }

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
        /// The caller's bScan buffer is passed on as it is, and the result is whatever the wrapped
        /// client returns.
        /// </summary>
        public override FrameData GetFastBScan(int horizontalSlice, byte[] bScan)
        {
            return _scanDataClient.GetFastBScan(horizontalSlice, bScan);
        }

        public override FrameData GetFrameData(int frame)
        {
            return _scanDataClient.GetFrameData(frame);
        }

        /// <summary>
        /// newWidth and newHeight are forwarded without validation.
        /// </summary>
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
        /// The hash is taken from the wrapped ScanDataClient rather than from this object.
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
        /// ScanDepth, ScanHeight and ScanWidth have no setters here and always reflect the wrapped
        /// client.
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

        /// <summary>
        /// Frame buffer and count are handed over together; this wrapper keeps no copy.
        /// </summary>
        public override void SetFrames(byte[] frames, int numberOfFrames)
        {
            _scanDataClient.SetFrames(frames, numberOfFrames);
        }

        public override void SetImageLength(int imageLength)
        {
            _scanDataClient.SetImageLength(imageLength);
        }

        /// <summary>
        /// The source's values go to the wrapped client, not to this object's base fields.
        /// </summary>
        public override void SetMemberVariables(ScanData source)
        {
            _scanDataClient.SetMemberVariables(source);
        }

        public override void UpdateFrom(Core.OctSystem.IScanSettings scanSettings, Core.OctSystem.IScanPatternProperties scanPatternProperties,
            Core.OctSystem.IOCTFrameCollection item)
        {
            _scanDataClient.UpdateFrom(scanSettings, scanPatternProperties, item);
        }

        /// <summary>
        /// When the caller leaves out spatialGroupOrder and flipData, they keep their defaults of
        /// null and false and are forwarded unchanged.
        /// </summary>
        public override void UpdateFrom(int frameCollectionNo, Core.OctSystem.IScanSettings scanSettings,
            Core.OctSystem.IScanPatternProperties scanPatternProperties,
            Core.OctSystem.IOCTFrameCollection item, int[] spatialGroupOrder = null, bool flipData = false)
        {
            _scanDataClient.UpdateFrom(frameCollectionNo, scanSettings, scanPatternProperties, item, spatialGroupOrder, flipData);
        }

        public override ImageSettings Settings
        {
            get { return _scanDataClient.Settings; }

            set { _scanDataClient.Settings = value; }
        }

        /// <summary>
        /// Not part of the base API, so callers need this concrete type to reset the wrapped
        /// client's state.
        /// </summary>
        public void ResetObjectState()
        {
            _scanDataClient.ResetObjectState();
        }
    }

}

/*
 * Presents scan data through the OctScanData base type while keeping the frames, dimensions and
 * settings in a ScanDataClient tied to a client session. Apart from Dispose and GetHashCode, every
 * member forwards straight to that one field with the same arguments and returns its result, so
 * reads and writes of frame size, frame count, pixel data and settings all reach the same
 * ScanDataClient. The session constructor passes 0 to the base and builds the client with a fixed
 * ScanDataInstanceId value. The size and buffer constructors pass their argument to the base and
 * leave the client unset.
 */
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.OctSystem;
using SYLELIN.SDOCT.ScanPatterns;


        

namespace SYLELIN.OctEngine.ConnectionManager
{
    public class OctScanDataClient : OctScanData
    {
        /// <summary>
        /// Assigned only by the session constructor and null after the other two, which is why
        /// Dispose and GetHashCode test it before use.
        /// </summary>
        ScanDataClient _scanDataClient;

        /// <summary>
        /// The base is given 0, and the data members below route to the client rather than to base
        /// storage; the session and acquisitionDataInstanceId are paired with the fixed
        /// AcquisitionDataOctDataOctScanData instance id.
        /// </summary>
        public OctScanDataClient(ClientSession clientSession, int acquisitionDataInstanceId) : base(0)
        {
            _scanDataClient = new ScanDataClient(clientSession, acquisitionDataInstanceId, ScanDataInstanceId.AcquisitionDataOctDataOctScanData);    
        }

        /// <summary>
        /// Passes size straight to the base; no ScanDataClient is created.
        /// </summary>
        public OctScanDataClient(int size) : base(size)
        {

        }
        /// <summary>
        /// Hands the buffer to the base only; no ScanDataClient is created here either.
        /// </summary>
        public OctScanDataClient(byte [] buffer) : base(buffer)
        {

        }

        /// <summary>
        /// Both accessors reach the client, so a value set here is read back from the client and
        /// not from base state.
        /// </summary>
        public override string AlgorithmVersion
        {
            get => _scanDataClient.AlgorithmVersion;
            set => _scanDataClient.AlgorithmVersion = value;
        }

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


        /// <summary>
        /// Forwards to the client's AppendMultiFrameData with the same three arguments.
        /// </summary>
        public override void AppendMultiFrameData(byte[] pixelData, int startIndex, int length)
        {
            _scanDataClient.AppendMultiFrameData(pixelData, startIndex, length);
        }

        /// <summary>
        /// Disposes the remote client, if one is attached, and then the base class.
        /// </summary>
        public override void Dispose()
        {
            _scanDataClient?.Dispose();
            base.Dispose();
        }

        public override int FrameHeight
        {
            get => _scanDataClient.FrameHeight;
            set => _scanDataClient.FrameHeight = value;
        }

        public override int FrameWidth
        {
            get => _scanDataClient.FrameWidth;
            set => _scanDataClient.FrameWidth = value;
        }

        public override int FramesPerGroup
        {
            get => _scanDataClient.FramesPerGroup;
            set => _scanDataClient.FramesPerGroup = value;
        }

        /// <summary>
        /// The caller's bScan buffer is passed through as given, and the FrameData returned is
        /// whatever the client returns.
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
            get => _scanDataClient.NumberOfFrames;
            set => _scanDataClient.NumberOfFrames = value;
        }

        /// <summary>
        /// Hash follows the wrapped client's identity, so two wrappers around one client hash
        /// alike. Without a client the base hash is used.
        /// </summary>
        public override int GetHashCode()
        {
            return _scanDataClient != null ? _scanDataClient.GetHashCode() : base.GetHashCode();
        }

        public override FrameData GetSlowBScan(int verticalSlice, byte[] bScan)
        {
            return _scanDataClient.GetSlowBScan(verticalSlice, bScan);
        }

        public override byte[] PixelData
        {
            get => _scanDataClient.PixelData;
            set => _scanDataClient.PixelData = value;
        }

        /// <summary>
        /// ScanDepth, ScanHeight and ScanWidth are read-only overrides, so there is no setter to
        /// forward.
        /// </summary>
        public override int ScanDepth
        {
            get => _scanDataClient.ScanDepth;
        }

        public override int ScanHeight
        {
            get => _scanDataClient.ScanHeight;
        }

        public override int ScanWidth
        {
            get => _scanDataClient.ScanWidth;
        }


        /// <summary>
        /// numberOfFrames is passed alongside the frames array unchanged; no check against the
        /// array length is made here.
        /// </summary>
        public override void SetFrames(byte[] frames, int numberOfFrames)
        {
            _scanDataClient.SetFrames(frames, numberOfFrames);
        }

        public override void SetImageLength(int imageLength)
        {
            _scanDataClient.SetImageLength(imageLength);
        }

        public override void SetMemberVariables(ScanData source)
        {
            _scanDataClient.SetMemberVariables(source);
        }

        public override void UpdateFrom(IScanSettings scanSettings, IScanPatternProperties scanPatternProperties, IOCTFrameCollection item)
        {
            _scanDataClient.UpdateFrom(scanSettings, scanPatternProperties, item);
        }

        /// <summary>
        /// The optional spatialGroupOrder and flipData are forwarded as received, so a caller who
        /// omits them makes the client see null and false.
        /// </summary>
        public override void UpdateFrom(int frameCollectionNo, IScanSettings scanSettings, IScanPatternProperties scanPatternProperties, IOCTFrameCollection item, int[] spatialGroupOrder = null, bool flipData = false)
        {
            _scanDataClient.UpdateFrom(frameCollectionNo, scanSettings, scanPatternProperties, item, spatialGroupOrder, flipData);
        }


        public override ImageSettings Settings
        {
            get => _scanDataClient.Settings;
            set => _scanDataClient.Settings = value;
        }

        /// <summary>
        /// Not an override, so only code holding an OctScanDataClient, not the OctScanData base
        /// type, can reach this reset.
        /// </summary>
        public void ResetObjectState()
        {
            _scanDataClient.ResetObjectState();
        }

    }
}

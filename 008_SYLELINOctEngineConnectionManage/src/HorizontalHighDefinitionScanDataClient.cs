/*
 * Presents horizontal high-definition scan data on the client by wrapping one ScanDataClient. That
 * client is bound to ScanDataInstanceId.AcquisitionDataOctDataHorizontalHighDefinitionScanData for
 * the given acquisition-data instance. Every override, including Dispose, GetHashCode and both
 * UpdateFrom overloads, passes its arguments straight to the inner client and returns its result.
 * ResetObjectState is forwarded the same way. The only field is that inner client.
 */
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.OctSystem;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.ConnectionManager
{
    internal class HorizontalHighDefinitionScanDataClient : HorizontalHighDefinitionScanData
    {
        /// <summary>
        /// Created once in the constructor and never replaced. Every member goes through it.
        /// </summary>
        private ScanDataClient _scanDataClient;



        /// <summary>
        /// base(0) is passed as it stands. The scan-data instance id that selects the server object
        /// is fixed here when the ScanDataClient is created, not taken from the caller.
        /// </summary>
        public HorizontalHighDefinitionScanDataClient(ClientSession clientSession, int acquisitionDataInstanceId)
            : base(0)
        {

            _scanDataClient = new ScanDataClient(clientSession, acquisitionDataInstanceId, ScanDataInstanceId.AcquisitionDataOctDataHorizontalHighDefinitionScanData);
        }

        public override string AlgorithmVersion
        {
            get
            {
                return _scanDataClient.AlgorithmVersion;
            }
            set
            {
                _scanDataClient.AlgorithmVersion = value;
            }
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

        public override void AppendMultiFrameData(byte[] pixelData, int startIndex, int length)
        {
            _scanDataClient.AppendMultiFrameData(pixelData, startIndex, length);
        }

        /// <summary>
        /// Disposal is handed to the inner client. This class has no other field to release.
        /// </summary>
        public override void Dispose()
        {
            _scanDataClient.Dispose();
        }

        public override int FrameHeight
        {
            get
            {
                return _scanDataClient.FrameHeight;
            }
            set
            {
                _scanDataClient.FrameHeight = value;
            }
        }

        public override int FrameWidth
        {
            get
            {
                return _scanDataClient.FrameWidth;
            }
            set
            {
                _scanDataClient.FrameWidth = value;
            }
        }

        public override int FramesPerGroup
        {
            get
            {
                return _scanDataClient.FramesPerGroup;
            }
            set
            {
                _scanDataClient.FramesPerGroup = value;
            }
        }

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
            get
            {
                return _scanDataClient.NumberOfFrames;
            }
            set
            {
                _scanDataClient.NumberOfFrames = value;
            }
        }

        /// <summary>
        /// The hash code comes from the inner client, so it reflects that object's hash, not this
        /// wrapper's own identity.
        /// </summary>
        public override int GetHashCode()
        {
            return _scanDataClient.GetHashCode();
        }

        public override FrameData GetSlowBScan(int verticalSlice, byte[] bScan)
        {
            return _scanDataClient.GetSlowBScan(verticalSlice, bScan);
        }

        /// <summary>
        /// No copy is made at this layer. Callers get whatever array the inner client's PixelData
        /// returns, and setting the property passes the array on unchanged.
        /// </summary>
        public override byte[] PixelData
        {
            get
            {
                return _scanDataClient.PixelData;
            }
            set
            {
                _scanDataClient.PixelData = value;
            }
        }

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

        // To keep it simple and to avoid firing events for each property being set, this method will send a ScanDataData with all
        // of the variables to the server.
        public override void SetMemberVariables(ScanData source)
        {
            _scanDataClient.SetMemberVariables(source);
        }

        /// <summary>
        /// Forwards all three arguments unchanged to the matching inner overload.
        /// </summary>
        public override void UpdateFrom(IScanSettings scanSettings, IScanPatternProperties scanPatternProperties, IOCTFrameCollection item)
        {
            _scanDataClient.UpdateFrom(scanSettings, scanPatternProperties, item);
        }

        /// <summary>
        /// A call that leaves out the optional arguments gets null and false filled in here, and
        /// those values are passed on explicitly. Any defaults declared on the inner client's
        /// overload therefore never apply through this wrapper.
        /// </summary>
        public override void UpdateFrom(int frameCollectionNo, IScanSettings scanSettings, IScanPatternProperties scanPatternProperties, IOCTFrameCollection item,
            int[] spatialGroupOrder = null, bool flipData = false)
        {
            _scanDataClient.UpdateFrom(frameCollectionNo, scanSettings, scanPatternProperties, item, spatialGroupOrder, flipData);
        }

        /// <summary>
        /// This is not an override, so it can be reached only through a reference typed as this
        /// class. It passes the call to the inner ScanDataClient's ResetObjectState.
        /// </summary>
        public void ResetObjectState()
        {
            _scanDataClient.ResetObjectState();
        }
    }
}

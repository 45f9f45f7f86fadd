/*
 * Exposes vertical high-definition scan data as a VerticalHighDefinitionScanData whose overridden
 * members all forward to one ScanDataClient, built from a client session and an acquisition data
 * instance id. No overridden member keeps state of its own: property gets and sets, frame appends,
 * B-scan and frame reads, updates and disposal go straight to the wrapped client, so their values
 * and exceptions are the client's. ResetObjectState is the one extra public member, and it
 * forwards too.
 */
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.OctSystem;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.ConnectionManager
{
    internal class VerticalHighDefinitionScanDataClient : VerticalHighDefinitionScanData
    {
        /// <summary>
        /// The single wrapped client, assigned only in the constructor and read by every member
        /// below.
        /// </summary>
        private ScanDataClient _scanDataClient;

        public VerticalHighDefinitionScanDataClient(ClientSession clientSession, int acquisitionDataInstanceId)
            : base(0)
        {
            // The ScanDataInstanceId value picks the vertical high-definition scan data within the
            // acquisition data instance named by acquisitionDataInstanceId, reached through
            // clientSession.
            _scanDataClient = new ScanDataClient(clientSession, acquisitionDataInstanceId,
                ScanDataInstanceId.AcquisitionDataOctDataVerticalHighDefinitionScanData);
        }

        public override string AlgorithmVersion
        {
            get
            {
                return _scanDataClient.AlgorithmVersion;
            }
            set
            {
                // Setters forward without keeping a local copy, so a later get returns what the
                // client reports, not necessarily the value that was set.
                _scanDataClient.AlgorithmVersion = value;
            }
        }
        public override void AppendFrameData(SYLELIN.OctEngine.Core.FrameData data)
        {
            _scanDataClient.AppendFrameData(data);
        }
        /// <summary>
        /// The numBytes overload and the startIndex/length overload stay separate here because each
        /// maps to the matching client overload.
        /// </summary>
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
        /// Releases the wrapped client.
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

        /// <summary>
        /// The caller's bScan buffer is handed to the client together with the slice index, and the
        /// FrameData the client returns is passed back as is.
        /// </summary>
        public override SYLELIN.OctEngine.Core.FrameData GetFastBScan(int horizontalSlice, byte[] bScan)
        {
            return _scanDataClient.GetFastBScan(horizontalSlice, bScan);
        }

        public override SYLELIN.OctEngine.Core.FrameData GetFrameData(int frame)
        {
            return _scanDataClient.GetFrameData(frame);
        }

        public override SYLELIN.OctEngine.Core.FrameData GetFrameDataSubSampled(int frame, int newWidth, int newHeight)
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
        /// The hash is that of the wrapped client, not of this wrapper; Equals is not overridden
        /// here.
        /// </summary>
        public override int GetHashCode()
        {
            return _scanDataClient.GetHashCode();
        }

        public override SYLELIN.OctEngine.Core.FrameData GetSlowBScan(int verticalSlice, byte[] bScan)
        {
            return _scanDataClient.GetSlowBScan(verticalSlice, bScan);
        }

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

        /// <summary>
        /// ScanDepth, ScanHeight and ScanWidth are read-only here and come straight from the
        /// client.
        /// </summary>
        public override int ScanDepth
        {
            get
            {
                return _scanDataClient.ScanDepth;
            }
        }

        public override int ScanHeight
        {
            get
            {
                return _scanDataClient.ScanHeight;
            }
        }

        public override int ScanWidth
        {
            get
            {
                return _scanDataClient.ScanWidth;
            }
        }

        public override void SetFrames(byte[] frames, int numberOfFrames)
        {
            _scanDataClient.SetFrames(frames, numberOfFrames);
        }

        public override void SetImageLength(int imageLength)
        {
            _scanDataClient.SetImageLength(imageLength);
        }

        public override void SetMemberVariables(SYLELIN.OctEngine.Core.ScanData source)
        {
            _scanDataClient.SetMemberVariables(source);
        }

        public override void UpdateFrom(IScanSettings scanSettings,
            IScanPatternProperties scanPatternProperties, IOCTFrameCollection item)
        {
            _scanDataClient.UpdateFrom(scanSettings, scanPatternProperties, item);
        }

        /// <summary>
        /// The optional spatialGroupOrder and flipData are passed on explicitly, so the client
        /// receives either the caller's values or the defaults of null and false.
        /// </summary>
        public override void UpdateFrom(int frameCollectionNo, IScanSettings scanSettings, IScanPatternProperties scanPatternProperties,
            IOCTFrameCollection item, int[] spatialGroupOrder = null, bool flipData = false)
        {
            _scanDataClient.UpdateFrom(frameCollectionNo, scanSettings, scanPatternProperties, item, spatialGroupOrder, flipData);
        }

        /// <summary>
        /// Not an override, so callers must hold this concrete type to reach it; the client does
        /// the reset.
        /// </summary>
        public void ResetObjectState()
        {
            _scanDataClient.ResetObjectState();
        }
    }
}

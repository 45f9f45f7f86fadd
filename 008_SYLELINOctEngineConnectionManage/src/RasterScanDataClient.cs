using SYLELIN.SDOCT.CorecoBridge;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.OctSystem;
using System;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// Client class for accessing raster scan data in engine through a network connection.
    /// </summary>
    /// <remarks>Though this class derives from <see cref="RasterScanData"/>, it does not 
    /// hold any data itself; every member is forwarded to the equivalent object on the engine.
    /// </remarks>
    public class RasterScanDataClient : RasterScanData
    {
        /// <summary>
        /// This is the only state the class holds. Every member reads or writes through it, so
        /// nothing is cached locally.
        /// </summary>
        private ScanDataClient _scanDataClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="RasterScanDataClient"/> class using information
        /// to uniquely identify a raster scan data object residing on the engine. The client resident
        /// object will use a proxy to communicate with the equivalent object on the engine.
        /// </summary>
        /// <param name="clientSession">Session on server on which to communicate.</param>
        /// <param name="acquisitionDataInstanceId">Identifier of the equivalent raster scan in the engine.</param>
        public RasterScanDataClient(ClientSession clientSession, int acquisitionDataInstanceId)
            : base(null)
        {
            // The instance id and the raster scan kind together identify the engine-side object.
            // The base gets null because this class keeps no local scan data.
            _scanDataClient = new ScanDataClient(clientSession, acquisitionDataInstanceId, ScanDataInstanceId.AcquisitionDataOctDataRasterScanData);
        }

        /// <summary>
        /// Gets or sets the algorithm version.
        /// </summary>
        /// <value>The algorithm version.</value>
        public override string AlgorithmVersion
        {
            get
            {
                // Each get is a remote round trip, so repeated reads in a loop cost one call each.
                return _scanDataClient.AlgorithmVersion;
            }
            set
            {
                // The value is written on the engine object. A later get returns whatever the
                // engine then holds, not a local copy.
                _scanDataClient.AlgorithmVersion = value;
            }
        }

        /// <summary>
        /// Appends the frame data.
        /// </summary>
        /// <param name="data">Frame data to append.</param>
        public override void AppendFrameData(FrameData data)
        {
            _scanDataClient.AppendFrameData(data);
        }

        /// <summary>
        /// Appends the frame data.
        /// </summary>
        /// <param name="pixelData">Buffer of pixel data.</param>
        /// <param name="numBytes">Number bytes in buffer to append.</param>
        public override void AppendFrameData(byte[] pixelData, int numBytes)
        {
            // Only the first numBytes of the buffer are meant to be appended, so the buffer may be
            // larger than the data.
            _scanDataClient.AppendFrameData(pixelData, numBytes);
        }

        /// <summary>
        /// Appends the frame data.
        /// </summary>
        /// <param name="pixelData">The pixel data.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="length">The length.</param>
        public override void AppendFrameData(byte[] pixelData, int startIndex, int length)
        {
            // Appends the range of length bytes starting at startIndex. The range must lie inside
            // pixelData.
            _scanDataClient.AppendFrameData(pixelData, startIndex, length);
        }

        /// <summary>
        /// Appends the multi frame data.
        /// </summary>
        /// <param name="pixelData">The pixel data.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="length">The length.</param>
        public override void AppendMultiFrameData(byte[] pixelData, int startIndex, int length)
        {
            // This forwards to the single-frame range append on the client, with the same start
            // and length.
            _scanDataClient.AppendFrameData(pixelData, startIndex, length);
        }

        /// <summary>
        /// Releases all unmanaged and, optionally, managed resources.
        /// </summary>
        public override void Dispose()
        {
            // This releases the remote-backed client. Members used after this point act on a
            // disposed client.
            _scanDataClient.Dispose();
        }

        /// <summary>
        /// Gets or sets the height of the frame in pixels.
        /// </summary>
        /// <value>The height of the frame in pixels.</value>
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

        /// <summary>
        /// Gets or sets the width of the frame in pixels.
        /// </summary>
        /// <value>The width of the frame in pixels.</value>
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

        /// <summary>
        /// Gets or sets the number of frames per group.
        /// </summary>
        /// <value>The frames per group.</value>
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
        /// Very fast organization of (linearly ordered) pixel data in frames into a B-scan.
        /// </summary>
        /// <param name="horizontalSlice">The horizontal slice.</param>
        /// <param name="bScan">The b scan.</param>
        /// <returns>FrameData.</returns>
        public override FrameData GetFastBScan(int horizontalSlice, byte[] bScan)
        {
            // The caller supplies the bScan buffer, so one buffer can be reused across slices. The
            // returned FrameData comes from the engine-side result.
            return _scanDataClient.GetFastBScan(horizontalSlice, bScan);
        }

        /// <summary>
        /// Gets the frame data.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <returns>FrameData.</returns>
        public override FrameData GetFrameData(int frame)
        {
            // The frame index is passed unchecked, so range checking happens on the engine side.
            return _scanDataClient.GetFrameData(frame);
        }

        /// <summary>
        /// Gets the frame data sub sampled.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="newWidth">The new width.</param>
        /// <param name="newHeight">The new height.</param>
        /// <returns>FrameData.</returns>
        public override FrameData GetFrameDataSubSampled(int frame, int newWidth, int newHeight)
        {

            // The new width and height are the size of the sub-sampled result, not of the source
            // frame.
            return _scanDataClient.GetFrameDataSubSampled(frame, newWidth, newHeight);
        }

        /// <summary>
        /// Gets or sets the number of frames.
        /// </summary>
        /// <value>The number of frames.</value>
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
        /// Gets the hash code.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            // The hash comes from the client object, so two wrappers share a hash only when their
            // clients do.
            return _scanDataClient.GetHashCode();
        }

        /// <summary>
        /// Very fast organization of (linearly ordered) pixel data in frames into a B-scan.
        /// </summary>
        /// <param name="verticalSlice">The vertical slice.</param>
        /// <param name="bScan">The b scan.</param>
        /// <returns>FrameData.</returns>
        public override FrameData GetSlowBScan(int verticalSlice, byte[] bScan)
        {
            return _scanDataClient.GetSlowBScan(verticalSlice, bScan);
        }

        /// <summary>
        /// Gets or sets the pixel data.
        /// </summary>
        /// <value>The pixel data.</value>
        public override byte[] PixelData
        {
            get
            {
                // Reading this may move the whole pixel array, so prefer frame or slice getters
                // when only part of the data is needed.
                return _scanDataClient.PixelData;
            }
            set
            {
                // Assigning sends the whole array to the engine object.
                _scanDataClient.PixelData = value;
            }
        }

        /// <summary>
        /// Gets the scan depth.
        /// </summary>
        /// <value>The scan depth.</value>
        public override int ScanDepth
        {
            get
            {
                // Scan dimensions are read-only here. They follow from values held on the engine,
                // so there is no local setter to keep in step.
                return _scanDataClient.ScanDepth;
            }
        }

        /// <summary>
        /// Gets the height of the scan.
        /// </summary>
        /// <value>The height of the scan.</value>
        public override int ScanHeight
        {
            get
            {
                return _scanDataClient.ScanHeight;
            }
        }

        /// <summary>
        /// Gets the width of the scan.
        /// </summary>
        /// <value>The width of the scan.</value>
        public override int ScanWidth
        {
            get
            {
                return _scanDataClient.ScanWidth;
            }
        }

        /// <summary>
        /// Sets the frames.
        /// </summary>
        /// <param name="frames">The frames.</param>
        /// <param name="numberOfFrames">The number of frames.</param>
        public override void SetFrames(byte[] frames, int numberOfFrames)
        {
            // numberOfFrames tells the engine how many frames the buffer holds. It should agree
            // with the frame size times the count.
            _scanDataClient.SetFrames(frames, numberOfFrames);
        }
        /// <summary>
        /// Sets the length of the image.
        /// </summary>
        /// <param name="imageLength">The image length in bytes.</param>
        public override void SetImageLength(int imageLength)
        {
            // The length is in bytes.
            _scanDataClient.SetImageLength(imageLength);
        }

        /// <summary>
        /// Sets the member variables.
        /// </summary>
        /// <param name="source">The source.</param>
        public override void SetMemberVariables(ScanData source)
        {
            // This copies members from a local ScanData source onto the engine-side object.
            _scanDataClient.SetMemberVariables(source);
        }

        /// <summary>
        /// Updates from.
        /// </summary>
        /// <param name="scanSettings">The scan settings.</param>
        /// <param name="scanPatternProperties">The scan pattern properties.</param>
        /// <param name="item">The item.</param>
        public override void UpdateFrom(IScanSettings scanSettings, IScanPatternProperties scanPatternProperties, IOCTFrameCollection item)
        {
            _scanDataClient.UpdateFrom(scanSettings, scanPatternProperties, item);
        }

        /// <summary>
        /// Updates from.
        /// </summary>
        /// <param name="frameCollectionNo">The frame collection no.</param>
        /// <param name="scanSettings">The scan settings.</param>
        /// <param name="scanPatternProperties">The scan pattern properties.</param>
        /// <param name="item">The item.</param>
        /// <param name="spatialGroupOrder">The spatial group order.</param>
        /// <param name="flipData">if set to <c>true</c> [flip data].</param>
        public override void UpdateFrom(int frameCollectionNo, IScanSettings scanSettings, IScanPatternProperties scanPatternProperties, IOCTFrameCollection item, int[] spatialGroupOrder = null, bool flipData = false)
        {
            // The optional arguments keep their defaults (no group order, no flip) when omitted.
            // They are forwarded as given.
            _scanDataClient.UpdateFrom(frameCollectionNo, scanSettings, scanPatternProperties, item, spatialGroupOrder, flipData);
        }

        /// <summary>
        /// Gets or sets the image settings.
        /// </summary>
        public override ImageSettings Settings
        {
            get
            {
                return _scanDataClient.Settings;
            }
            set
            {
                _scanDataClient.Settings = value;
            }
        }

        /// <summary>
        /// Resets the object state in an attempt to reclaim resources over time.
        /// </summary>
        public void ResetObjectState()
        {
            // This member is not part of the base class. Callers must hold this type to reach it.
            _scanDataClient.ResetObjectState();
        }
    }
}

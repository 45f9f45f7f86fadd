/*
 * Stands in on the client for one scan-data object held by the server. Every property and method
 * forwards to ClientSession.ScanDataProxyWrapper with the acquisition-data instance id and the
 * ScanDataInstanceId given to the constructor, so no scan value is cached here and each get is a
 * new remote call. Bulk pixel data comes back as a LargeDataManifest and is pulled into a
 * LargeDataBlock reserved from the session's LargeDataDeliveryDepot. PixelData, GetFrameData and
 * GetFrameDataSubSampled each keep their own block between calls and replace it only when it is
 * too small. Settings keeps one ImageSettingsRemote that is refreshed on every read.
 * ResetObjectState releases the blocks and drops that settings object, and the next read reserves
 * and builds them again.
 */
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.OctSystem;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer;

namespace SYLELIN.OctEngine.ConnectionManager
{
    public class FundusScanDataClient : FundusScanData
    {
        /// <summary>
        /// Together with _instanceId, this addresses the server-side object on every proxy call.
        /// Neither is changed after construction.
        /// </summary>
        private int _acquisitionDataInstanceId;
        private ScanDataInstanceId _instanceId;
        /// <summary>
        /// Supplies the scan-data proxy, the large-data depot and the session given to each
        /// RemoteLargeDataStreamer, so all remote traffic goes through it.
        /// </summary>
        private ClientSession _clientSession;
        /// <summary>
        /// Created on the first Settings read and reused after that, so every read hands out the
        /// same object until ResetObjectState clears it.
        /// </summary>
        private ImageSettingsRemote _settings;

        // Data buffers to receive Large data
        private LargeDataBlock _pixelDataBuffer;
        /// <summary>
        /// Used only by GetFrameData. Subsampled reads use _frameDataSubSampledBuffer instead, so
        /// the two kinds of read never reserve into or replace each other's block.
        /// </summary>
        private LargeDataBlock _frameDataBuffer;
        private LargeDataBlock _frameDataSubSampledBuffer;


        /// <summary>
        /// Only stores the ids and the session. Nothing is fetched or reserved until a member is
        /// used.
        /// </summary>
        public FundusScanDataClient(ClientSession clientSession, int acquisitionDataInstanceId, ScanDataInstanceId instanceId)
        {
            _acquisitionDataInstanceId = acquisitionDataInstanceId;
            _instanceId = instanceId;
            _clientSession = clientSession;
        }

        public override string AlgorithmVersion
        {
            get
            {
                return _clientSession.ScanDataProxyWrapper.GetAlgorithmVersion(_acquisitionDataInstanceId, _instanceId);
            }
            set
            {
                _clientSession.ScanDataProxyWrapper.SetAlgorithmVersion(_acquisitionDataInstanceId, _instanceId, value);
            }
        }

        public override void AppendFrameData(byte[] pixelData, int numBytes)
        {
            _clientSession.ScanDataProxyWrapper.AppendFrameDataPixelData(_acquisitionDataInstanceId, _instanceId, pixelData, numBytes);
        }

        public override void AppendFrameData(byte[] pixelData, int startIndex, int length)
        {
            _clientSession.ScanDataProxyWrapper.AppendFrameDataPixelDataSubset(_acquisitionDataInstanceId, _instanceId, pixelData, startIndex, length);
        }

        public override void AppendFrameData(FrameData data)
        {
            FrameDataData frameDataData = new FrameDataData(data, (LargeDataDeliveryDepot)null);
            _clientSession.ScanDataProxyWrapper.AppendFrameDataFrameData(_acquisitionDataInstanceId, _instanceId, frameDataData);
        }

        public override void AppendMultiFrameData(byte[] pixelData, int startIndex, int length)
        {
            _clientSession.ScanDataProxyWrapper.AppendMultipleFrameData(_acquisitionDataInstanceId, _instanceId, pixelData, startIndex, length);
        }

        public override int FrameHeight
        {
            get
            {
                return _clientSession.ScanDataProxyWrapper.GetFrameHeight(_acquisitionDataInstanceId, _instanceId);
            }
            set
            {
                _clientSession.ScanDataProxyWrapper.SetFrameHeight(_acquisitionDataInstanceId, _instanceId, value);
            }
        }

        public override int FrameWidth
        {
            get
            {
                return _clientSession.ScanDataProxyWrapper.GetFrameWidth(_acquisitionDataInstanceId, _instanceId);
            }
            set
            {
                _clientSession.ScanDataProxyWrapper.SetFrameWidth(_acquisitionDataInstanceId, _instanceId, value);
            }
        }

        public override FrameData GetFastBScan(int horizontalSlice, byte[] bScan)
        {
            // The caller supplies the destination array. Only its length is sent to the server,
            // and the returned FrameData is built against that same array through a
            // RemoteLargeDataStreamer. A null bScan fails with NullReferenceException before any
            // remote call.
            FrameDataData result = _clientSession.ScanDataProxyWrapper.GetFastBScan(_acquisitionDataInstanceId, _instanceId, horizontalSlice, bScan.Length);
            return result.ToFrameData(new RemoteLargeDataStreamer(_clientSession), bScan);
        }

        public override FrameData GetFrameData(int frame)
        {
            // When the reply carries a LargeDataManifest, the frame is built against
            // _frameDataBuffer through a RemoteLargeDataStreamer. Without one, ToFrameData()
            // builds it from the reply alone and no block is reserved.
            FrameDataData result = _clientSession.ScanDataProxyWrapper.GetFrameData(_acquisitionDataInstanceId, _instanceId, frame);
            if (result.LargeDataManifest != null)
            {
                // The block grows but is never shrunk. It is reserved on first use and replaced
                // only when it is smaller than the manifest's DataBytes. For example, a 2,000-byte
                // block gets a 3,000-byte frame: the block is disposed and a 3,000-byte one
                // reserved. A later 1,500-byte frame reuses the 3,000-byte block.
                if (_frameDataBuffer == null)
                {
                    _frameDataBuffer = _clientSession.LargeDataDeliveryDepot.ReserveData(result.LargeDataManifest.DataBytes, 1100000, true);
                }
                else if (_frameDataBuffer.Length < result.LargeDataManifest.DataBytes)
                {
                    // The smaller block is disposed before the field is overwritten, because after
                    // the assignment nothing here refers to it any more.
                    _frameDataBuffer.Dispose();
                    _frameDataBuffer = _clientSession.LargeDataDeliveryDepot.ReserveData(result.LargeDataManifest.DataBytes, 1100000, true);
                }

                return result.ToFrameData(new RemoteLargeDataStreamer(_clientSession), _frameDataBuffer.Buffer);
            }
            return result.ToFrameData();
        }

        public override FrameData GetFrameDataSubSampled(int frame, int newWidth, int newHeight)
        {
            FrameDataData result = _clientSession.ScanDataProxyWrapper.GetFrameDataSubSampled(_acquisitionDataInstanceId, _instanceId, frame, newWidth, newHeight);
            // Uses the same reserve-or-grow rule as GetFrameData, but with its own block, so a
            // subsampled read never replaces the full-frame block.
            if (result.LargeDataManifest != null)
            {
                if (_frameDataSubSampledBuffer == null)
                {
                    _frameDataSubSampledBuffer = _clientSession.LargeDataDeliveryDepot.ReserveData(result.LargeDataManifest.DataBytes, 1100000, true);
                }
                else if (_frameDataSubSampledBuffer.Length < result.LargeDataManifest.DataBytes)
                {
                    _frameDataSubSampledBuffer.Dispose();
                    _frameDataSubSampledBuffer = _clientSession.LargeDataDeliveryDepot.ReserveData(result.LargeDataManifest.DataBytes, 1100000, true);
                }

                return result.ToFrameData(new RemoteLargeDataStreamer(_clientSession), _frameDataSubSampledBuffer.Buffer);
            }

            return result.ToFrameData();
        }

        public override FrameData GetSlowBScan(int verticalSlice, byte[] bScan)
        {
            // Works like GetFastBScan but for a vertical slice. The caller's array length is sent,
            // and the same array is used to build the result.
            FrameDataData result = _clientSession.ScanDataProxyWrapper.GetSlowBScan(_acquisitionDataInstanceId, _instanceId, verticalSlice, bScan.Length);
            return result.ToFrameData(new RemoteLargeDataStreamer(_clientSession), bScan);
        }

        public override int NumberOfFrames
        {
            get
            {
                return _clientSession.ScanDataProxyWrapper.GetNumberOfFrames(_acquisitionDataInstanceId, _instanceId);
            }
            set
            {
                _clientSession.ScanDataProxyWrapper.SetNumberOfFrames(_acquisitionDataInstanceId, _instanceId, value);
            }
        }

        public override byte[] PixelData
        {
            get
            {
                // Unlike the frame reads, there is no inline path here. The manifest's DataBytes
                // always decides both the block size and the transfer length.
                LargeDataManifest manifest = _clientSession.ScanDataProxyWrapper.GetPixelData(_acquisitionDataInstanceId, _instanceId);

                if (_pixelDataBuffer == null)
                {
                    _pixelDataBuffer = _clientSession.LargeDataDeliveryDepot.ReserveData(manifest.DataBytes, 1100000, true);
                }
                else if (_pixelDataBuffer.Length < manifest.DataBytes)
                {
                    _pixelDataBuffer.Dispose();
                    _pixelDataBuffer = _clientSession.LargeDataDeliveryDepot.ReserveData(manifest.DataBytes, 1100000, true);
                }

                // The transfer is given the block's own array as its target and manifest.DataBytes
                // as its length.
                RemoteLargeDataStreamer.TransferToBuffer(_clientSession, manifest.DataId, _pixelDataBuffer.Buffer, manifest.DataBytes);
                // The caller receives the block's own array, not a copy. Repeated reads return the
                // same array while the block is big enough, and that array is the target of the
                // next transfer.
                return _pixelDataBuffer.Buffer;
            }
            set
            {
                // The setter sends the array straight through the proxy and leaves
                // _pixelDataBuffer untouched.
                _clientSession.ScanDataProxyWrapper.SetPixelData(_acquisitionDataInstanceId, _instanceId, value);
            }
        }

        public override int ScanDepth
        {
            get { return _clientSession.ScanDataProxyWrapper.GetScanDepth(_acquisitionDataInstanceId, _instanceId); }
        }

        public override int ScanHeight
        {
            get { return _clientSession.ScanDataProxyWrapper.GetScanHeight(_acquisitionDataInstanceId, _instanceId); }
        }

        public override int ScanWidth
        {
            get { return _clientSession.ScanDataProxyWrapper.GetScanWidth(_acquisitionDataInstanceId, _instanceId); }
        }

        public override void SetFrames(byte[] frames, int numberOfFrames)
        {
            _clientSession.ScanDataProxyWrapper.SetFrames(_acquisitionDataInstanceId, _instanceId, frames, numberOfFrames);
        }

        public override void SetImageLength(int imageLength)
        {
            _clientSession.ScanDataProxyWrapper.SetImageLength(_acquisitionDataInstanceId, _instanceId, imageLength);
        }

        // To keep it simple and to avoid firing events for each property being set, this method will send a ScanDataData with all
        // of the variables to the server.
        public override void SetMemberVariables(ScanData source)
        {
            _clientSession.ScanDataProxyWrapper.SetMemberVariables(_acquisitionDataInstanceId, _instanceId, new ScanDataData(source));
        }

        public override ImageSettings Settings
        {
            get
            {
                ImageSettingsData settingsData = _clientSession.ScanDataProxyWrapper.GetSettings(_acquisitionDataInstanceId, _instanceId);
                // Settings are fetched on every read. The first read creates the
                // ImageSettingsRemote, and later reads pass the new data to UpdateSettings on that
                // same object, so references handed out earlier are the ones being updated.
                if (_settings == null)
                {
                    _settings = new ImageSettingsRemote(_clientSession, _acquisitionDataInstanceId, _instanceId, settingsData);
                }
                _settings.UpdateSettings(settingsData);

                return _settings;
            }
            set
            {
                // The setter sends a new ImageSettingsData built from the value and leaves
                // _settings as it is. The next get refreshes it from the server.
                _clientSession.ScanDataProxyWrapper.SetSettings(_acquisitionDataInstanceId, _instanceId, new ImageSettingsData(value));
            }
        }


        /// <summary>
        /// Disposes each large-data block and nulls its field, so later reads reserve new blocks.
        /// Nulling _settings makes the next Settings read build a new ImageSettingsRemote rather
        /// than update the old one. A second call does nothing, because each block is checked for
        /// null first.
        /// </summary>
        public void ResetObjectState()
        {
            if (_pixelDataBuffer != null)
            {
                _pixelDataBuffer.Dispose();
                _pixelDataBuffer = null;
            }

            if (_frameDataBuffer != null)
            {
                _frameDataBuffer.Dispose();
                _frameDataBuffer = null;
            }

            if (_frameDataSubSampledBuffer != null)
            {
                _frameDataSubSampledBuffer.Dispose();
                _frameDataSubSampledBuffer = null;
            }

            _settings = null;
        }
    }
}

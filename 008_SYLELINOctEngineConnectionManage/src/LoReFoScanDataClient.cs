/*
 * Implements scan data for a remote scan, sending every property and method through the session's
 * scan data proxy, addressed by the acquisition data instance id and the scan data instance id.
 * Small values and whole frame descriptions travel in the call itself. Large payloads such as
 * pixel data and big frames come back as a manifest and are streamed into buffers reserved from
 * the session's large data depot. Each kind of transfer keeps its own buffer and reuses it while
 * it is large enough. ResetObjectState releases those buffers and drops the cached settings
 * wrapper.
 */
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer;

namespace SYLELIN.OctEngine.ConnectionManager
{
    public class LoReFoScanDataClient : LoReFoScanData
    {
        /// <summary>
        /// Passed first on every proxy call, together with _instanceId, so the server can locate
        /// this scan's data.
        /// </summary>
        private int _acquisitionDataInstanceId;
        private ScanDataInstanceId _instanceId;
        private ClientSession _clientSession;

        /// <summary>
        /// Created on the first Settings read and refreshed on every read after that;
        /// ResetObjectState clears it.
        /// </summary>
        private ImageSettingsRemote _settings;

        /// <summary>
        /// There is one buffer per kind of large transfer, so a frame read never writes into the
        /// pixel data buffer, or the reverse. A buffer is replaced only when a transfer needs more
        /// bytes than its Length.
        /// </summary>
        private LargeDataBlock _pixelDataBuffer;
        private LargeDataBlock _frameDataBuffer;
        private LargeDataBlock _frameDataSubSampledBuffer;

        /// <summary>
        /// Only stores the session and the ids; no remote call happens until a member is used.
        /// </summary>
        public LoReFoScanDataClient(ClientSession clientSession, int acquisitionDataInstanceId,
            ScanDataInstanceId instanceId)
        {
            _acquisitionDataInstanceId = acquisitionDataInstanceId;
            _instanceId = instanceId;
            _clientSession = clientSession;
        }

        /// <summary>
        /// Each accessor here and below makes its own remote round trip, and the value is not
        /// cached.
        /// </summary>
        public override string AlgorithmVersion
        {
            get { return _clientSession.ScanDataProxyWrapper.GetAlgorithmVersion(_acquisitionDataInstanceId, _instanceId); }
            set { _clientSession.ScanDataProxyWrapper.SetAlgorithmVersion(_acquisitionDataInstanceId, _instanceId, value); }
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
            // The frame is wrapped in a FrameDataData, with null as the second argument, before it
            // is sent.
            _clientSession.ScanDataProxyWrapper.AppendFrameDataFrameData(_acquisitionDataInstanceId, _instanceId, new FrameDataData(data, null));
        }

        public override void AppendMultiFrameData(byte[] pixelData, int startIndex, int length)
        {
            _clientSession.ScanDataProxyWrapper.AppendMultipleFrameData(_acquisitionDataInstanceId, _instanceId, pixelData, startIndex, length);
        }

        public override int FrameHeight
        {
            get { return _clientSession.ScanDataProxyWrapper.GetFrameHeight(_acquisitionDataInstanceId, _instanceId); }
            set
            {
                _clientSession.ScanDataProxyWrapper.SetFrameHeight(_acquisitionDataInstanceId, _instanceId, value);
            }
        }

        public override int FrameWidth
        {
            get { return _clientSession.ScanDataProxyWrapper.GetFrameWidth(_acquisitionDataInstanceId, _instanceId); }
            set
            {
                _clientSession.ScanDataProxyWrapper.SetFrameWidth(_acquisitionDataInstanceId, _instanceId, value);
            }
        }

        public override FrameData GetFastBScan(int horizontalSlice, byte[] bScan)
        {
            // Only bScan's length goes to the server; the reply is then streamed into bScan
            // itself, so the caller's array receives the slice.
            var remoteFrameData = _clientSession.ScanDataProxyWrapper.GetFastBScan(_acquisitionDataInstanceId, _instanceId, horizontalSlice, bScan.Length);

            return remoteFrameData.ToFrameData(new RemoteLargeDataStreamer(_clientSession), bScan);
        }

        public override FrameData GetFrameData(int frame)
        {
            var remoteFrameData = _clientSession.ScanDataProxyWrapper.GetFrameData(_acquisitionDataInstanceId, _instanceId, frame);

            // A manifest means the payload did not fit in the reply and must be streamed
            // separately; without one, the frame is built from the reply alone.
            if (remoteFrameData.LargeDataManifest != null)
            {
                if (_frameDataBuffer == null)
                {
                    _frameDataBuffer = _clientSession.LargeDataDeliveryDepot.ReserveData(remoteFrameData.LargeDataManifest.DataBytes, 1100000, true);
                }
                else
                {
                    // For example, a buffer of Length 500000 serves any later frame up to 500000
                    // bytes, while a 600000-byte frame disposes it and reserves a larger one. The
                    // buffer therefore only grows.
                    if (_frameDataBuffer.Length < remoteFrameData.LargeDataManifest.DataBytes)
                    {
                        _frameDataBuffer.Dispose();
                        _frameDataBuffer = _clientSession.LargeDataDeliveryDepot.ReserveData(remoteFrameData.LargeDataManifest.DataBytes, 1100000, true);
                    }
                }

                // The same buffer is passed on every call that streams data, so a later frame read
                // can overwrite what an earlier one delivered.
                return remoteFrameData.ToFrameData(new RemoteLargeDataStreamer(_clientSession), _frameDataBuffer.Buffer);
            }

            return remoteFrameData.ToFrameData();
        }

        public override FrameData GetFrameDataSubSampled(int frame, int newWidth, int newHeight)
        {
            // Follows the same flow as GetFrameData but uses its own buffer, so subsampled frames
            // and full frames never share storage.
            var remoteFrameData = _clientSession.ScanDataProxyWrapper.GetFrameDataSubSampled(_acquisitionDataInstanceId, _instanceId, frame, newWidth, newHeight);

            if (remoteFrameData.LargeDataManifest != null)
            {
                if (_frameDataSubSampledBuffer == null)
                {
                    _frameDataSubSampledBuffer = _clientSession.LargeDataDeliveryDepot.ReserveData(remoteFrameData.LargeDataManifest.DataBytes, 1100000, true);
                }
                else
                {
                    if (_frameDataSubSampledBuffer.Length < remoteFrameData.LargeDataManifest.DataBytes)
                    {
                        _frameDataSubSampledBuffer.Dispose();
                        _frameDataSubSampledBuffer = _clientSession.LargeDataDeliveryDepot.ReserveData(remoteFrameData.LargeDataManifest.DataBytes, 1100000, true);
                    }
                }

                return remoteFrameData.ToFrameData(new RemoteLargeDataStreamer(_clientSession), _frameDataSubSampledBuffer.Buffer);
            }

            return remoteFrameData.ToFrameData();
        }

        public override FrameData GetSlowBScan(int verticalSlice, byte[] bScan)
        {
            // Works like GetFastBScan but along a vertical slice; the caller's bScan receives the
            // data.
            var remoteFrameData = _clientSession.ScanDataProxyWrapper.GetSlowBScan(_acquisitionDataInstanceId, _instanceId, verticalSlice, bScan.Length);

            return remoteFrameData.ToFrameData(new RemoteLargeDataStreamer(_clientSession), bScan);
        }

        public override int NumberOfFrames
        {
            get { return _clientSession.ScanDataProxyWrapper.GetNumberOfFrames(_acquisitionDataInstanceId, _instanceId); }
            set
            {
                _clientSession.ScanDataProxyWrapper.SetNumberOfFrames(_acquisitionDataInstanceId, _instanceId, value);
            }
        }

        public override byte[] PixelData
        {
            get
            {
                // Pixel data always arrives as a DataId and DataBytes pair to be streamed. Unlike
                // the frame reads, there is no inline case and no null check.
                var pixelData = _clientSession.ScanDataProxyWrapper.GetPixelData(_acquisitionDataInstanceId, _instanceId);

                if (_pixelDataBuffer == null)
                {
                    _pixelDataBuffer = _clientSession.LargeDataDeliveryDepot.ReserveData(pixelData.DataBytes, 1100000, true);
                }
                else
                {
                    if (_pixelDataBuffer.Length < pixelData.DataBytes)
                    {
                        _pixelDataBuffer.Dispose();
                        _pixelDataBuffer = _clientSession.LargeDataDeliveryDepot.ReserveData(pixelData.DataBytes, 1100000, true);
                    }
                }

                // Streams DataBytes bytes of the data identified by DataId. This must come after
                // the reservation above, which ensures the buffer holds at least that many bytes.
                RemoteLargeDataStreamer.TransferToBuffer(_clientSession, pixelData.DataId, _pixelDataBuffer.Buffer, pixelData.DataBytes);

                // Each later PixelData read refills this same buffer unless it has to grow. Its
                // length can exceed the current DataBytes, because a larger buffer is kept.
                return _pixelDataBuffer.Buffer;
            }
            set { _clientSession.ScanDataProxyWrapper.SetPixelData(_acquisitionDataInstanceId, _instanceId, value); }
        }

        /// <summary>
        /// The scan dimensions are read-only from this client.
        /// </summary>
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

        /// <summary>
        /// Sends a ScanDataData built from source in a single call.
        /// </summary>
        public override void SetMemberVariables(ScanData source)
        {
            _clientSession.ScanDataProxyWrapper.SetMemberVariables(_acquisitionDataInstanceId, _instanceId, new ScanDataData(source));
        }

        public override ImageSettings Settings
        {
            get
            {
                // Settings are fetched on every read, even when the wrapper already exists. The
                // same ImageSettingsRemote instance is returned each time, updated to the server's
                // current values.
                var remoteSettings = _clientSession.ScanDataProxyWrapper.GetSettings(_acquisitionDataInstanceId, _instanceId);

                if (_settings == null)
                {
                    _settings = new ImageSettingsRemote(_clientSession, _acquisitionDataInstanceId, _instanceId, remoteSettings);
                }

                _settings.UpdateSettings(remoteSettings);

                return _settings;
            }
            // Sends an ImageSettingsData built from value. The cached _settings is not touched
            // here and picks up the change on the next read.
            set { _clientSession.ScanDataProxyWrapper.SetSettings(_acquisitionDataInstanceId, _instanceId, new ImageSettingsData(value)); }
        }

        /// <summary>
        /// Disposes each buffer and sets it to null, so the next large read reserves a new one, and
        /// drops _settings so the next Settings read builds a new wrapper. Repeated calls do
        /// nothing further, because null fields are skipped.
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

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SYLELIN.OctEngine.Core.OctSystem;

namespace SYLELIN.OctEngine.Core
{
    /// <summary>
    /// Pixel data of a scan: NumberOfFrames frames of FrameWidth x FrameHeight bytes each, held one after the other.
    /// For OCT data a frame is a B-scan (FrameWidth A-scans, FrameHeight pixels deep); ScanWidth is the A-scans per
    /// B-scan, ScanHeight the number of B-scans and ScanDepth the pixels per A-scan.
    /// </summary>
    [DataContract]
    public class ScanData : IDisposable
    {
        object _syncRoot;
        [DataMember] byte[] _pixels = new byte[0];
        [DataMember] int _length;                 // bytes in use
        [DataMember] int _frameWidth, _frameHeight, _numberOfFrames;
        [DataMember] ImageSettings _settings = new ImageSettings();
        string _algorithmVersion;
        int _framesPerGroup;

        /// <summary>Guards the pixels (made on first use, so deserialized instances have one too).</summary>
        protected object _sync { get { if (_syncRoot == null) System.Threading.Interlocked.CompareExchange(ref _syncRoot, new object(), null); return _syncRoot; } }

        public ScanData() { }

        public ScanData(int size) { _pixels = new byte[Math.Max(0, size)]; }

        public ScanData(byte[] buffer) { _pixels = buffer ?? new byte[0]; _length = _pixels.Length; }

        [DataMember] public virtual string AlgorithmVersion { get { return _algorithmVersion; } set { _algorithmVersion = value; } }

        public virtual int FrameWidth { get { return _frameWidth; } set { _frameWidth = value; } }
        public virtual int FrameHeight { get { return _frameHeight; } set { _frameHeight = value; } }
        [DataMember] public virtual int FramesPerGroup { get { return _framesPerGroup; } set { _framesPerGroup = value; } }

        /// <summary>The frames held; when not set explicitly, the count of whole frames in the data.</summary>
        public virtual int NumberOfFrames
        {
            get { lock (_sync) return _numberOfFrames > 0 ? _numberOfFrames : FrameSize == 0 ? 0 : _length / FrameSize; }
            set { _numberOfFrames = value; }
        }

        public virtual int ScanWidth { get { return FrameWidth; } }
        public virtual int ScanHeight { get { return NumberOfFrames; } }
        public virtual int ScanDepth { get { return FrameHeight; } }

        public virtual ImageSettings Settings { get { return _settings; } set { _settings = value ?? new ImageSettings(); } }

        /// <summary>All frames, one after the other (a copy of the bytes in use).</summary>
        public virtual byte[] PixelData
        {
            get
            {
                lock (_sync)
                {
                    if (_length == _pixels.Length) return _pixels;
                    var copy = new byte[_length];
                    Buffer.BlockCopy(_pixels, 0, copy, 0, _length);
                    return copy;
                }
            }
            set { lock (_sync) { _pixels = value ?? new byte[0]; _length = _pixels.Length; } }
        }

        protected int FrameSize { get { return FrameWidth * FrameHeight; } }

        /// <summary>Reserves room for imageLength bytes and drops the frames held.</summary>
        public virtual void SetImageLength(int imageLength)
        {
            if (imageLength < 0) throw new ArgumentOutOfRangeException("imageLength");
            lock (_sync) { _pixels = new byte[imageLength]; _length = 0; _numberOfFrames = 0; }
        }

        /// <summary>Replaces the data with numberOfFrames frames taken from frames.</summary>
        public virtual void SetFrames(byte[] frames, int numberOfFrames)
        {
            if (frames == null) throw new ArgumentNullException("frames");
            lock (_sync)
            {
                int bytes = FrameSize * numberOfFrames;
                if (bytes > frames.Length) throw new ArgumentException("The buffer holds fewer than " + numberOfFrames + " frames.");
                _pixels = new byte[bytes];
                Buffer.BlockCopy(frames, 0, _pixels, 0, bytes);
                _length = bytes;
                _numberOfFrames = 0;
            }
        }

        public virtual void AppendFrameData(byte[] pixelData, int numBytes) { AppendFrameData(pixelData, 0, numBytes); }

        public virtual void AppendFrameData(byte[] pixelData, int startIndex, int length)
        {
            if (pixelData == null) throw new ArgumentNullException("pixelData");
            if (startIndex < 0 || length < 0 || startIndex + length > pixelData.Length) throw new ArgumentOutOfRangeException("length");
            lock (_sync)
            {
                if (_length + length > _pixels.Length)
                {
                    var grown = new byte[Math.Max(_length + length, _pixels.Length * 2)];
                    Buffer.BlockCopy(_pixels, 0, grown, 0, _length);
                    _pixels = grown;
                }
                Buffer.BlockCopy(pixelData, startIndex, _pixels, _length, length);
                _length += length;
            }
        }

        /// <summary>Appends a frame; the first frame sets the frame size, later frames must match it.</summary>
        public virtual void AppendFrameData(FrameData data)
        {
            if (data == null) throw new ArgumentNullException("data");
            lock (_sync)
            {
                if (FrameSize == 0) { FrameWidth = data.Width; FrameHeight = data.Height; }
                else if (data.Width != FrameWidth || data.Height != FrameHeight)
                    throw new ArgumentException("Frame of " + data.Width + " x " + data.Height + " does not match " + FrameWidth + " x " + FrameHeight + ".");
                AppendFrameData(data.PixelData, 0, FrameSize);
            }
        }

        /// <summary>Appends several whole frames at once.</summary>
        public virtual void AppendMultiFrameData(byte[] pixelData, int startIndex, int length)
        {
            if (FrameSize > 0 && length % FrameSize != 0) throw new ArgumentException("Length is not a whole number of frames.");
            AppendFrameData(pixelData, startIndex, length);
        }

        /// <summary>Copies size and settings (not the pixels) from source.</summary>
        public virtual void SetMemberVariables(ScanData source)
        {
            if (source == null) throw new ArgumentNullException("source");
            FrameWidth = source.FrameWidth; FrameHeight = source.FrameHeight; FramesPerGroup = source.FramesPerGroup;
            AlgorithmVersion = source.AlgorithmVersion; Settings = new ImageSettings(source.Settings);
        }

        /// <summary>
        /// What SetMemberVariables and SetFrames(source.PixelData, source.NumberOfFrames) do, written to this instance's
        /// fields without calling its virtual members, so that a subclass's constructor (the remote clients') may use it.
        /// </summary>
        internal void CopyFieldsFrom(ScanData source)
        {
            var pixels = source.PixelData;
            int frames = source.NumberOfFrames;
            lock (_sync)
            {
                _frameWidth = source.FrameWidth; _frameHeight = source.FrameHeight; _framesPerGroup = source.FramesPerGroup;
                _algorithmVersion = source.AlgorithmVersion; _settings = new ImageSettings(source.Settings);
                int bytes = _frameWidth * _frameHeight * frames;
                if (bytes > pixels.Length) throw new ArgumentException("The buffer holds fewer than " + frames + " frames.");
                _pixels = new byte[bytes];
                Buffer.BlockCopy(pixels, 0, _pixels, 0, bytes);
                _length = bytes;
                _numberOfFrames = 0;
            }
        }

        public virtual FrameData GetFrameData(int frame)
        {
            lock (_sync)
            {
                CheckFrame(frame);
                var pixels = new byte[FrameSize];
                Buffer.BlockCopy(_pixels, frame * FrameSize, pixels, 0, FrameSize);
                return new FrameData(FrameWidth, FrameHeight, frame, pixels);
            }
        }

        public virtual FrameData GetFrameDataSubSampled(int frame, int newWidth, int newHeight)
        {
            return GetFrameDataSubSampled(frame, newWidth, newHeight, null);
        }

        /// <summary>The frame resampled (nearest pixel) to newWidth x newHeight, into buffer when it is large enough.</summary>
        public virtual FrameData GetFrameDataSubSampled(int frame, int newWidth, int newHeight, byte[] buffer)
        {
            if (newWidth <= 0 || newHeight <= 0) throw new ArgumentOutOfRangeException("newWidth");
            lock (_sync)
            {
                CheckFrame(frame);
                var pixels = buffer != null && buffer.Length >= newWidth * newHeight ? buffer : new byte[newWidth * newHeight];
                int offset = frame * FrameSize;
                for (int y = 0; y < newHeight; y++)
                {
                    int sy = (int)((long)y * FrameHeight / newHeight);
                    for (int x = 0; x < newWidth; x++)
                        pixels[y * newWidth + x] = _pixels[offset + sy * FrameWidth + (int)((long)x * FrameWidth / newWidth)];
                }
                return new FrameData(newWidth, newHeight, frame, pixels);
            }
        }

        /// <summary>The B-scan along the fast axis: frame horizontalSlice as it was acquired.</summary>
        public virtual FrameData GetFastBScan(int horizontalSlice, byte[] bScan)
        {
            lock (_sync)
            {
                CheckFrame(horizontalSlice);
                var pixels = bScan != null && bScan.Length >= FrameSize ? bScan : new byte[FrameSize];
                Buffer.BlockCopy(_pixels, horizontalSlice * FrameSize, pixels, 0, FrameSize);
                return new FrameData(FrameWidth, FrameHeight, horizontalSlice, pixels);
            }
        }

        /// <summary>
        /// The B-scan along the slow axis at A-scan column verticalSlice: one column per frame, so it is
        /// NumberOfFrames wide and FrameHeight deep.
        /// </summary>
        public virtual FrameData GetSlowBScan(int verticalSlice, byte[] bScan)
        {
            lock (_sync)
            {
                if (verticalSlice < 0 || verticalSlice >= FrameWidth) throw new ArgumentOutOfRangeException("verticalSlice", verticalSlice, "No A-scan column " + verticalSlice + ".");
                int frames = NumberOfFrames, size = frames * FrameHeight;
                var pixels = bScan != null && bScan.Length >= size ? bScan : new byte[size];
                for (int f = 0; f < frames; f++)
                    for (int y = 0; y < FrameHeight; y++)
                        pixels[y * frames + f] = _pixels[f * FrameSize + y * FrameWidth + verticalSlice];
                return new FrameData(frames, FrameHeight, verticalSlice, pixels);
            }
        }

        public virtual void UpdateFrom(IScanSettings scanSettings, IScanPatternProperties scanPatternProperties, IOCTFrameCollection item)
        {
            UpdateFrom(0, scanSettings, scanPatternProperties, item);
        }

        /// <summary>
        /// Takes the frames of a frame collection. spatialGroupOrder gives the collection index of each output frame;
        /// flipData mirrors each frame left to right.
        /// </summary>
        public virtual void UpdateFrom(int frameCollectionNo, IScanSettings scanSettings, IScanPatternProperties scanPatternProperties, IOCTFrameCollection item, int[] spatialGroupOrder = null, bool flipData = false)
        {
            if (item == null) throw new ArgumentNullException("item");
            lock (_sync)
            {
                FrameWidth = item.FrameWidth; FrameHeight = item.FrameHeight;
                if (scanSettings != null) { Settings.WidthMM = scanSettings.WidthMm; Settings.HeightMM = scanSettings.HeightMm; Settings.DepthMM = scanSettings.DepthMm; }
                int count = spatialGroupOrder != null ? spatialGroupOrder.Length : item.Count;
                SetImageLength(count * FrameSize);
                for (int i = 0; i < count; i++)
                {
                    var frame = item.GetFrame(spatialGroupOrder != null ? spatialGroupOrder[i] : i);
                    if (flipData)
                    {
                        frame = (byte[])frame.Clone();
                        for (int y = 0; y < FrameHeight; y++) Array.Reverse(frame, y * FrameWidth, FrameWidth);
                    }
                    AppendFrameData(frame, 0, FrameSize);
                }
            }
        }

        void CheckFrame(int frame)
        {
            if (FrameSize == 0 || frame < 0 || frame >= NumberOfFrames)
                throw new ArgumentOutOfRangeException("frame", frame, "The scan data hold " + NumberOfFrames + " frames.");
        }

        public virtual void Dispose() { lock (_sync) { _pixels = new byte[0]; _length = 0; } }
    }

    /// <summary>OCT volume data (B-scans).</summary>
    [DataContract]
    public class OctScanData : ScanData
    {
        public OctScanData() { }
        public OctScanData(int size) : base(size) { }
        public OctScanData(byte[] buffer) : base(buffer) { }
    }

    /// <summary>Raster (line) scan: the B-scans of the raster lines, taken from the acquired OCT data.</summary>
    [DataContract]
    public class RasterScanData : OctScanData
    {
        public RasterScanData(OctScanData source) { CopyFrom(this, source); }

        internal static void CopyFrom(ScanData target, ScanData source)
        {
            if (source != null) target.CopyFieldsFrom(source);
        }
    }

    /// <summary>Cube (volume) scan.</summary>
    [DataContract]
    public class CubeScanData : OctScanData
    {
        public CubeScanData(OctScanData source) { RasterScanData.CopyFrom(this, source); }
    }

    /// <summary>Raster lines averaged over their repeats (FramesPerGroup frames per line).</summary>
    [DataContract]
    public class EnhancedRasterScanData : OctScanData { public EnhancedRasterScanData(int size) : base(size) { } }
    [DataContract]
    public class CorrectedScanData : OctScanData { public CorrectedScanData(int size) : base(size) { } }
    [DataContract]
    public class MotionCorrectionScanData : OctScanData { public MotionCorrectionScanData(int size) : base(size) { } }
    [DataContract]
    public class NoiseScanData : OctScanData { public NoiseScanData(int size) : base(size) { } }
    [DataContract]
    public class HorizontalHighDefinitionScanData : OctScanData { public HorizontalHighDefinitionScanData(int size) : base(size) { } }
    [DataContract]
    public class VerticalHighDefinitionScanData : OctScanData { public VerticalHighDefinitionScanData(int size) : base(size) { } }

    /// <summary>En-face projection of the OCT volume (one frame).</summary>
    [DataContract]
    public class OctEnfaceScanData : ScanData { }

    /// <summary>Fundus (LSO) image (one frame).</summary>
    [DataContract]
    public class FundusScanData : ScanData { }

    /// <summary>Low resolution fundus image built from the OCT alignment scans (one frame).</summary>
    [DataContract]
    public class LoReFoScanData : ScanData { }
}

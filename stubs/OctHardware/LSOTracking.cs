// Stand-in for SYLELIN.SDOCT.CorecoTracking.LSOTracking, the native LSO (line-scanning ophthalmoscope) fundus
// tracker that follows eye movement on the fundus frames during alignment and acquisition and reports the
// transformations, frame quality and repeat-scan registration. This simulated tracker works on the frames it is
// given: quality from the frame's contrast, eye movement from the shift of the frame's intensity centroid against
// the reference frame, OCT time stamps and per-frame eye positions collected during acquisition mode.
using System;
using System.Collections.Generic;

namespace SYLELIN.SDOCT.CorecoTracking
{
    public enum RepeatFundusQuality { Bad, Good, IncorrectSize }

    public class TrackingTransformation
    {
        public TrackingTransformation() { }
        public TrackingTransformation(double x, double y, double rotation, double cx, double cy)
        { XOffsetMm = x; YOffsetMm = y; RotationDegrees = rotation; CenterOfRotationXMm = cx; CenterOfRotationYMm = cy; }
        public double XOffsetMm { get; set; }
        public double YOffsetMm { get; set; }
        public double RotationDegrees { get; set; }
        public double CenterOfRotationXMm { get; set; }
        public double CenterOfRotationYMm { get; set; }
    }

    public class FundusTransformations : EventArgs
    {
        public TrackingTransformation CurrentToReference { get; set; }
        public TrackingTransformation RepeatToReference { get; set; }
        public TrackingTransformation CurrentGalvoSettings { get; set; }
    }

    public class FrameQualityFactor : EventArgs { public double FrameQuality { get; set; } }

    public class ImageQualityEventArgs : EventArgs
    {
        public bool Good { get; set; }
        public int ScanCompletePercent { get; set; }
    }

    public class LogMessageEventArg : EventArgs
    {
        public string Message { get; set; }
        public Exception Exception { get; set; }
    }

    public class ZStatus : EventArgs { public bool Good { get; set; } }

    public class LSOTracking
    {
        const float GoodQuality = 40f;   // on the tracker's 0..100 scale
        readonly object _lock = new object();
        double _scanWidthDeg, _scanHeightDeg, _pixScaleX = 1, _pixScaleY = 1, _scanX, _scanY;
        int _timeoutMs;
        float _rescanThreshold;
        byte[] _lastFrame, _reference;
        int _frameWidth, _frameHeight;
        double _refCx, _refCy;
        bool _alignment, _paused, _acquisition;
        readonly List<double> _octTimeStamps = new List<double>();
        readonly List<TrackingTransformation> _fixation = new List<TrackingTransformation>();
        TrackingTransformation _current = new TrackingTransformation();
        double _accuracySum;

        public event EventHandler<ImageQualityEventArgs> ImageProcessed;
        public event EventHandler<ZStatus> ZStatusReady;
        public event EventHandler<FrameQualityFactor> FrameQualityFactorAvailable;
        public event EventHandler<FundusTransformations> FundusEyeMovement;
        public event EventHandler<LogMessageEventArg> LogMessage;

        public bool EnableZTracking { get; set; }
        public bool TrackingEnabled { get; set; }
        public bool IsRepeatTrackingOn { get; private set; }
        public bool ScanTracked { get; private set; }
        public bool ScanAborted { get; private set; }
        public bool ScanForcedToComplete { get; private set; }
        public bool AcqusitionTrackingInProgress { get { return _acquisition; } }
        public bool TrackingAlgorithmException { get; private set; }
        public uint SliceNumberPerBlock { get { return 4; } }
        public float CurrentReferenceFrameQuality { get; private set; }
        public float AverageAccuracy { get { lock (_lock) return _fixation.Count == 0 ? 0f : (float)(_accuracySum / _fixation.Count); } }
        public TrackingTransformation InitialOffsets { get; private set; }
        public byte[] RepeatImage { get; private set; }
        public int RepeatImageWidth { get; private set; }
        public int RepeatImageHeight { get; private set; }
        public double RepeatXOffsetMm { get; private set; }
        public double RepeatYOffsetMm { get; private set; }
        public double RepeatRotationDegrees { get; private set; }

        public void Initialize(double scanWidthDeg, double scanHeightDeg, double pixScaleX, double pixScaleY, string algorithmParameters, int timeoutMs, float rescanErrorThreshold)
        {
            _scanWidthDeg = scanWidthDeg; _scanHeightDeg = scanHeightDeg; _pixScaleX = pixScaleX; _pixScaleY = pixScaleY;
            _timeoutMs = timeoutMs; _rescanThreshold = rescanErrorThreshold;
            InitialOffsets = new TrackingTransformation();
            Log("LSO tracker initialized with " + algorithmParameters, null);
        }

        public void UpdateScanPosition(double xMm, double yMm) { _scanX = xMm; _scanY = yMm; }
        public void UpdateTrackingRescanErrorThreshold(float threshold) { _rescanThreshold = threshold; }
        public void RepeatTrackingOn() { IsRepeatTrackingOn = true; }
        public void RepeatTrackingOff() { IsRepeatTrackingOn = false; }

        public void StartAlignmentTracking()
        {
            lock (_lock) { _alignment = true; _paused = false; _reference = null; ScanAborted = false; ScanForcedToComplete = false; }
            InitialOffsets = new TrackingTransformation(_scanX, _scanY, 0, 0, 0);
        }

        public void PauseAlignmentTracking() { _paused = true; }
        public void ResumeAlignmentTracking() { _paused = false; _alignment = true; }

        /// <summary>Enters acquisition mode; possible only while aligning with a usable reference frame.</summary>
        public bool StartAcquisitionMode()
        {
            lock (_lock)
            {
                if (!_alignment || _reference == null) return false;
                _acquisition = true; ScanTracked = false; ScanAborted = false; ScanForcedToComplete = false;
                _octTimeStamps.Clear(); _fixation.Clear(); _accuracySum = 0;
                return true;
            }
        }

        public void AbortAcquisitionTracking() { lock (_lock) { ScanAborted = _acquisition; _acquisition = false; _alignment = false; } }

        /// <summary>Stops tracking and returns the scan position corrected by the last measured eye movement.</summary>
        public TrackingTransformation Stop()
        {
            lock (_lock)
            {
                _alignment = false; _acquisition = false;
                double x = IsRepeatTrackingOn ? RepeatXOffsetMm : _scanX, y = IsRepeatTrackingOn ? RepeatYOffsetMm : _scanY;
                return new TrackingTransformation(x + _current.XOffsetMm, y + _current.YOffsetMm,
                    _current.RotationDegrees + (IsRepeatTrackingOn ? RepeatRotationDegrees : 0), _current.CenterOfRotationXMm, _current.CenterOfRotationYMm);
            }
        }

        public void ProcessLsoFrame(int width, int height, byte[] pixels, double timeStamp, int blockIndex, int tableIndex, bool trash, bool isHomed)
        {
            if (pixels == null || trash) return;
            double quality = Quality(pixels), cx, cy;
            Centroid(pixels, width, height, out cx, out cy);
            FundusTransformations movement = null;
            bool good;
            lock (_lock)
            {
                _lastFrame = pixels; _frameWidth = width; _frameHeight = height;
                good = quality >= GoodQuality && !isHomed;
                if ((_alignment || _acquisition) && !_paused)
                {
                    if (_reference == null && good)
                    {
                        _reference = (byte[])pixels.Clone(); _refCx = cx; _refCy = cy; CurrentReferenceFrameQuality = (float)quality;
                    }
                    if (_reference != null)
                    {
                        _current = new TrackingTransformation((cx - _refCx) * MmPerPixelX, (cy - _refCy) * MmPerPixelY, 0, width * MmPerPixelX / 2, height * MmPerPixelY / 2);
                        movement = new FundusTransformations
                        {
                            CurrentToReference = _current,
                            RepeatToReference = new TrackingTransformation(RepeatXOffsetMm, RepeatYOffsetMm, RepeatRotationDegrees, 0, 0),
                            CurrentGalvoSettings = new TrackingTransformation(_scanX + _current.XOffsetMm, _scanY + _current.YOffsetMm, 0, 0, 0),
                        };
                    }
                }
            }
            var q = FrameQualityFactorAvailable; if (q != null) q(this, new FrameQualityFactor { FrameQuality = quality });
            var p = ImageProcessed; if (p != null) p(this, new ImageQualityEventArgs { Good = good, ScanCompletePercent = _acquisition ? Math.Min(100, _octTimeStamps.Count) : 0 });
            var m = FundusEyeMovement; if (movement != null && m != null) m(this, movement);
        }

        public void ProcessFrameAcquired(int width, int height, int sliceIndex, byte[] frame, double timeStamp, int frameType)
        {
            bool z = false;
            lock (_lock)
            {
                if (!_acquisition || frameType == 0) return;   // alignment frames are not part of the scan
                _octTimeStamps.Add(timeStamp);
                _fixation.Add(new TrackingTransformation(_current.XOffsetMm, _current.YOffsetMm, _current.RotationDegrees, _current.CenterOfRotationXMm, _current.CenterOfRotationYMm));
                _accuracySum += Math.Sqrt(_current.XOffsetMm * _current.XOffsetMm + _current.YOffsetMm * _current.YOffsetMm);
                ScanTracked = _reference != null;
                z = EnableZTracking && IsTrackedZFrame(sliceIndex);
            }
            var h = ZStatusReady; if (z && h != null) h(this, new ZStatus { Good = frame != null && Quality(frame) > 5 });
        }

        public bool IsTrackedZFrame(int frameNumber) { return EnableZTracking && frameNumber % SliceNumberPerBlock == 0; }

        public byte[] GetReferenceFrame() { lock (_lock) return _reference; }
        public double[] GetOctTimeStamps() { lock (_lock) return _octTimeStamps.ToArray(); }
        public TrackingTransformation[] GetFixationInformation() { lock (_lock) return _fixation.ToArray(); }

        public void SetupRepeatTracking(byte[] repeatImage, double offsetXUm, double offsetYUm, float rotationRadians, out float quality, out RepeatFundusQuality status)
        {
            VerifyRepeatImage(repeatImage, _frameWidth, _frameHeight, out quality, out status);
            if (status == RepeatFundusQuality.IncorrectSize) return;
            RepeatImage = repeatImage; RepeatImageWidth = _frameWidth; RepeatImageHeight = _frameHeight;
            RepeatXOffsetMm = offsetXUm / 1000.0; RepeatYOffsetMm = offsetYUm / 1000.0; RepeatRotationDegrees = rotationRadians * 180.0 / Math.PI;
        }

        /// <summary>The image must have the LSO frame's size (any size before the first frame); quality is 0..1000.</summary>
        public void VerifyRepeatImage(byte[] repeatImage, int width, int height, out float quality, out RepeatFundusQuality status)
        {
            quality = 0;
            if (repeatImage == null || width <= 0 || height <= 0 || repeatImage.Length != width * height ||
                (_frameWidth > 0 && (width != _frameWidth || height != _frameHeight)))
            {
                status = RepeatFundusQuality.IncorrectSize;
                return;
            }
            quality = (float)Quality(repeatImage) * 10f;
            status = quality >= GoodQuality * 10f ? RepeatFundusQuality.Good : RepeatFundusQuality.Bad;
        }

        /// <summary>Rotates the last LSO frame's sized image in place about (centerX, centerY) pixels.</summary>
        public void RotateFundusImage(double rotationDegrees, double centerX, double centerY, byte[] frame)
        {
            int w = _frameWidth, h = _frameHeight;
            if (frame == null || w * h != frame.Length) throw new ArgumentException("Frame does not have the LSO frame size.");
            var source = (byte[])frame.Clone();
            double a = -rotationDegrees * Math.PI / 180, cos = Math.Cos(a), sin = Math.Sin(a);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int sx = (int)Math.Round(centerX + (x - centerX) * cos - (y - centerY) * sin);
                    int sy = (int)Math.Round(centerY + (x - centerX) * sin + (y - centerY) * cos);
                    frame[y * w + x] = sx >= 0 && sx < w && sy >= 0 && sy < h ? source[sy * w + sx] : (byte)0;
                }
        }

        double MmPerPixelX { get { return _frameWidth == 0 || _pixScaleX == 0 ? 0 : _scanWidthDeg / _frameWidth / _pixScaleX; } }
        double MmPerPixelY { get { return _frameHeight == 0 || _pixScaleY == 0 ? 0 : _scanHeightDeg / _frameHeight / _pixScaleY; } }

        /// <summary>Contrast as quality 0..100: the standard deviation of the pixels relative to 64.</summary>
        static double Quality(byte[] pixels)
        {
            if (pixels.Length == 0) return 0;
            double sum = 0, sq = 0;
            foreach (var b in pixels) { sum += b; sq += b * b; }
            double mean = sum / pixels.Length, sd = Math.Sqrt(Math.Max(0, sq / pixels.Length - mean * mean));
            return Math.Min(100, sd / 64 * 100);
        }

        static void Centroid(byte[] pixels, int width, int height, out double cx, out double cy)
        {
            double sum = 0, sx = 0, sy = 0;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++) { double v = pixels[y * width + x]; sum += v; sx += v * x; sy += v * y; }
            cx = sum == 0 ? 0 : sx / sum; cy = sum == 0 ? 0 : sy / sum;
        }

        void Log(string message, Exception exception)
        {
            var h = LogMessage; if (h != null) h(this, new LogMessageEventArg { Message = message, Exception = exception });
        }
    }
}

// Stand-in for SYLELIN.SDOCT.CorecoBridge, the library over the Coreco/Teledyne (Sapera) frame grabber that
// drives the galvo tables and delivers the OCT and LSO (fundus) camera frames. This simulated grabber produces
// frames of the configured size from a synthetic retina-like pattern on a timer thread.
using System;
using System.Threading;

namespace SYLELIN.SDOCT.CorecoBridge
{
    /// <summary>The galvo tables held by the grabber.</summary>
    public enum GalvoTableIndex
    {
        ScanProcessing = 0,
        Alignment = 1,
        Acquisition = 2,
        Optimization = 3,
    }

    /// <summary>
    /// A galvo table as loaded into the grabber: the X/Y mirror positions (mm) of every A-scan of every frame of a
    /// pattern. The grabber delivers frames of AScansPerFrame columns, FramesPerVolume frames per pass.
    /// </summary>
    public class GalvoTable
    {
        public GalvoTable(string name, int aScansPerFrame, int framesPerVolume, double[] x, double[] y)
        {
            Name = name; AScansPerFrame = aScansPerFrame; FramesPerVolume = framesPerVolume; X = x; Y = y;
        }
        public string Name { get; private set; }
        public int AScansPerFrame { get; private set; }
        public int FramesPerVolume { get; private set; }
        public double[] X { get; private set; }
        public double[] Y { get; private set; }
    }

    /// <summary>Board parameters (timeouts, OCT options) read by the engine.</summary>
    public class CorecoBoardParameters
    {
        public CorecoBoardParameters() { OCT = new OctBoardParameters(); }
        public OctBoardParameters OCT { get; set; }
    }

    public class OctBoardParameters
    {
        public OctBoardParameters() { SnapTimeoutTrackingMs = 20000; EnableZTracking = false; FramePeriodMs = 2; }
        public int? SnapTimeoutTrackingMs { get; set; }
        public bool EnableZTracking { get; set; }
        public int FramePeriodMs { get; set; }
    }

    /// <summary>Per-instrument camera calibration.</summary>
    public class CorecoCalibration
    {
        public CorecoCalibration() { DispersionCoefficient1 = -3.2e-5; DispersionCoefficient1EnhancedDepth = -3.6e-5; DispersionCoefficient2 = 1.1e-9; }
        public double DispersionCoefficient1 { get; set; }
        public double DispersionCoefficient1EnhancedDepth { get; set; }
        public double DispersionCoefficient2 { get; set; }
    }

    /// <summary>A frame delivered by the grabber.</summary>
    public class GrabbedFrameEventArgs : EventArgs
    {
        public GrabbedFrameEventArgs(byte[] pixels, int width, int height, int index, double timeStamp)
        { Pixels = pixels; Width = width; Height = height; Index = index; TimeStamp = timeStamp; }
        public byte[] Pixels { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Index { get; private set; }
        public double TimeStamp { get; private set; }
    }

    /// <summary>
    /// One simulated camera channel of the grabber. Grab streams frames until Stop; Snap delivers a fixed number of
    /// frames and then raises SnapComplete.
    /// </summary>
    public class FrameGrabber : IDisposable
    {
        readonly object _lock = new object();
        readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();
        Thread _thread;
        Run _run;

        /// <summary>One grab or snap; each has its own stop flag so a stopped loop never resumes.</summary>
        class Run { public volatile bool Stop; public int Frames; }

        public FrameGrabber(string name) { Name = name; FramePeriodMs = 2; }

        public string Name { get; private set; }
        public int FrameWidth { get; private set; }
        public int FrameHeight { get; private set; }
        public int FramesPerVolume { get; private set; }
        public int FramePeriodMs { get; set; }
        public bool IsGrabbing { get { return _thread != null && _thread.IsAlive; } }
        public string DriverVersion { get { return "SIM-Sapera-Driver 8.50"; } }
        public string FpgaVersion { get { return "SIM-Grabber-FPGA 3.2"; } }
        public string SerialNumber { get { return "SIM-" + Name.ToUpperInvariant() + "-0001"; } }
        public string ApiVersion { get { return "SIM-API 1.0"; } }
        public string SaperaVersion { get { return "SIM-Sapera 8.50"; } }

        public event EventHandler<GrabbedFrameEventArgs> FrameGrabbed;
        public event EventHandler SnapComplete;

        readonly System.Collections.Generic.Dictionary<GalvoTableIndex, GalvoTable> _tables = new System.Collections.Generic.Dictionary<GalvoTableIndex, GalvoTable>();
        public GalvoTableIndex ActiveTableIndex { get; private set; }
        public GalvoTable ActiveTable { get { GalvoTable t; _tables.TryGetValue(ActiveTableIndex, out t); return t; } }

        /// <summary>Loads a galvo table into one of the grabber's table slots.</summary>
        public void LoadTable(GalvoTableIndex index, GalvoTable table) { lock (_lock) _tables[index] = table; }

        /// <summary>Makes a loaded table the one the galvos run; the frames take its geometry.</summary>
        public void ActivateTable(GalvoTableIndex index, int depth)
        {
            GalvoTable table;
            lock (_lock)
            {
                if (!_tables.TryGetValue(index, out table)) throw new InvalidOperationException("No galvo table loaded in slot " + index + ".");
                ActiveTableIndex = index;
            }
            Configure(table.AScansPerFrame, depth, table.FramesPerVolume);
        }

        /// <summary>Sets the frame size and the number of frames (slices) a volume of the active pattern holds.</summary>
        public void Configure(int width, int height, int framesPerVolume)
        {
            if (width <= 0 || height <= 0 || framesPerVolume <= 0) throw new ArgumentOutOfRangeException("width");
            lock (_lock) { FrameWidth = width; FrameHeight = height; FramesPerVolume = framesPerVolume; }
        }

        public void Grab() { Start(0); }

        public void Snap(int frames) { Start(frames); }

        void Start(int frames)
        {
            Stop();
            var run = new Run { Frames = frames };
            _run = run;
            _thread = new Thread(() => Loop(run)) { IsBackground = true, Name = "FrameGrabber " + Name };
            _thread.Start();
        }

        public void Stop()
        {
            var t = _thread;
            var run = _run;
            if (run != null) run.Stop = true;
            if (t != null && t != Thread.CurrentThread) t.Join(2000);
            _thread = null;
        }

        void Loop(Run run)
        {
            int index = 0;
            while (!run.Stop)
            {
                int w, h, n;
                lock (_lock) { w = FrameWidth; h = FrameHeight; n = Math.Max(1, FramesPerVolume); }
                var pixels = SyntheticFrame(w, h, index % n, n);
                var handler = FrameGrabbed;
                if (handler != null) handler(this, new GrabbedFrameEventArgs(pixels, w, h, index % n, _clock.Elapsed.TotalMilliseconds));
                index++;
                if (run.Frames > 0 && index >= run.Frames)
                {
                    var done = SnapComplete;
                    if (done != null) done(this, EventArgs.Empty);
                    return;
                }
                if (FramePeriodMs > 0) Thread.Sleep(FramePeriodMs);
            }
        }

        /// <summary>
        /// A layered "retina": bright bands whose depth follows a shallow bowl across the frame and shifts with the
        /// slice, plus a dimmer background ramp. Row = depth (height), column = A-scan (width).
        /// </summary>
        public static byte[] SyntheticFrame(int width, int height, int slice, int slices)
        {
            var data = new byte[width * height];
            double sliceShift = slices > 1 ? Math.Sin(Math.PI * slice / (slices - 1)) * height * 0.05 : 0;
            for (int x = 0; x < width; x++)
            {
                double u = width > 1 ? (x - (width - 1) / 2.0) / width : 0;
                double surface = height * 0.35 + u * u * height * 0.4 - sliceShift;
                for (int y = 0; y < height; y++)
                {
                    double d = y - surface;
                    double v = 20 + 10.0 * y / height;
                    if (d >= 0 && d < height * 0.25) v = 120 + 100 * Math.Abs(Math.Cos(d * 0.35));
                    data[y * width + x] = (byte)Math.Max(0, Math.Min(255, v));
                }
            }
            return data;
        }

        public void Dispose() { Stop(); }
    }
}

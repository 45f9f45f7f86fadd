using System;
using System.IO;
using System.Text;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Core.SDOCTSystem;

namespace SYLELIN.OctEngine.Core
{
    /// <summary>The engine's entry point: creates the one controller of the process from an OctEngine.xml file.</summary>
    public static class OctManager
    {
        static readonly object _sync = new object();
        static OctEngineController _controller;

        public static OctControllerType ControllerType { get; private set; }

        /// <summary>The engine created by Create (null before).</summary>
        public static IAcquisitionController OctEngineController { get { return _controller; } }

        /// <summary>The engine with fundus tracking; the ZOptics engine is one.</summary>
        public static IAcquisitionTrackingController OctEngineTrackingController { get { return _controller as IAcquisitionTrackingController; } }

        public static IFirmwareController FirmwareController { get { return _controller == null ? null : _controller.FirmwareController; } }

        public static SystemParameters SystemParameters { get; private set; }

        public static void Create(OctControllerType controllerType, string pathOctEngineConfiguration)
        {
            Create(controllerType, pathOctEngineConfiguration, false);
        }

        /// <summary>
        /// Loads the configuration and creates the engine of the given type, replacing (and disposing) an earlier
        /// one. A missing configuration file gives FileNotFoundException. forceSimulatedMode runs the simulated
        /// hardware whatever the file says; this build has only the simulated hardware, so a configuration that asks
        /// for real hardware is refused.
        /// </summary>
        public static void Create(OctControllerType controllerType, string pathOctEngineConfiguration, bool forceSimulatedMode)
        {
            if (controllerType == OctControllerType.Undefined) throw new ArgumentException("A controller type is required.", "controllerType");
            var configuration = new OctEngineConfiguration(pathOctEngineConfiguration);
            if (forceSimulatedMode) configuration.SimulatedMode = true;
            if (!configuration.SimulatedMode)
                throw new NotSupportedException("Only the simulated OCT hardware is available; set SimulatedMode in " + pathOctEngineConfiguration + ".");
            lock (_sync)
            {
                if (_controller != null) _controller.Dispose();
                OctEngineController controller;
                if (controllerType == OctControllerType.ZOptics)
                    controller = new OctEngineTrackingController(configuration, new OctCamera(), new FundusCamera());
                else
                    controller = new SDOCTEngineController(configuration);
                _controller = controller;
                ControllerType = controllerType;
                SystemParameters = new SystemParameters(0.29, 0.29);
            }
        }
    }

    /// <summary>Optical constants of the instrument.</summary>
    public class SystemParameters
    {
        readonly double _mmPerDegreeX, _mmPerDegreeY;
        public SystemParameters(double mmPerDegreeX, double mmPerDegreeY) { _mmPerDegreeX = mmPerDegreeX; _mmPerDegreeY = mmPerDegreeY; }

        /// <summary>Millimeters on the retina per degree of scan angle (the model eye's; eyeLengthIndex 0 is the standard eye).</summary>
        public void GetOctMillimetersPerDegree(int eyeLengthIndex, out double mmPerDegreeX, out double mmPerDegreeY)
        {
            double scale = 1 + 0.01 * eyeLengthIndex;
            mmPerDegreeX = _mmPerDegreeX * scale; mmPerDegreeY = _mmPerDegreeY * scale;
        }
    }

    /// <summary>Versions of the engine and its hardware.</summary>
    public static class Versions
    {
        public static string OctEngine { get { return typeof(Versions).Assembly.GetName().Version.ToString(); } }
        public static string Fpga { get { var f = OctManager.FirmwareController; return f == null ? null : f.FpgaVersion; } }
        public static string Firmware { get { var f = OctManager.FirmwareController; return f == null ? null : f.FirmwareVersion; } }
        public static string CameraDriver
        {
            get { var d = OctManager.OctEngineController as IDiagnosticsController; return d == null ? null : d.CameraController.CameraDriverVersion; }
        }
    }

    /// <summary>
    /// Saves acquisitions. SaveRawData writes the acquisition's raw data into the configuration's workspace folder as
    /// one file "Raw_&lt;date&gt;_&lt;pattern&gt;.oct": the text header "SYLELIN-OCT-RAW 1", then for each scan data held
    /// a block (name, frame width, frame height, frame count, byte count, bytes).
    /// </summary>
    public class DataProcessorManager
    {
        readonly OctEngineConfiguration _configuration;

        public DataProcessorManager(string pathOctEngineConfig) { _configuration = new OctEngineConfiguration(pathOctEngineConfig); }

        public DataProcessorManager(string pathOctEngineConfig, string serviceAddress, bool show) : this(pathOctEngineConfig) { }

        /// <summary>Writes the raw data and returns the file's path.</summary>
        public virtual string SaveRawData(AcquisitionData rawData)
        {
            if (rawData == null || rawData.OctData == null || rawData.OctData.OctScanData == null)
                throw new ArgumentException("The acquisition holds no OCT data.", "rawData");
            Directory.CreateDirectory(_configuration.PathWorkspace);
            string path = Path.Combine(_configuration.PathWorkspace,
                "Raw_" + rawData.AcquisitionDate.ToString("yyyyMMdd_HHmmss_fff") + "_" + rawData.PatternType + ".oct");
            using (var writer = new BinaryWriter(File.Create(path), Encoding.UTF8))
            {
                writer.Write("SYLELIN-OCT-RAW 1");
                writer.Write(rawData.Eye.ToString());
                Write(writer, "OctScanData", rawData.OctData.OctScanData);
                Write(writer, "FundusData", rawData.FundusData);
                Write(writer, "LoReFoData", rawData.LoReFoData);
            }
            return path;
        }

        static void Write(BinaryWriter writer, string name, ScanData data)
        {
            if (data == null || data.NumberOfFrames == 0) return;
            var pixels = data.PixelData;
            writer.Write(name); writer.Write(data.FrameWidth); writer.Write(data.FrameHeight); writer.Write(data.NumberOfFrames);
            writer.Write(pixels.Length); writer.Write(pixels);
        }
    }
}

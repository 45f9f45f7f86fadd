using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace SYLELIN.OctEngine.Core
{
    /// <summary>
    /// The engine's configuration (OctEngine.xml): folders, the device files, which devices the instrument has and
    /// whether the hardware is simulated. The file's root holds one element per property, e.g.
    /// &lt;PathWorkspace&gt;Workspace&lt;/PathWorkspace&gt;; relative paths are taken from the file's folder.
    /// </summary>
    public class OctEngineConfiguration
    {
        /// <summary>Defaults: every folder is the engine's own folder, all devices present, simulated hardware.</summary>
        public OctEngineConfiguration()
        {
            string folder = Path.GetDirectoryName(typeof(OctEngineConfiguration).Assembly.Location);
            PathConfigurations = folder; PathAnalysisData = folder; PathGalvoTables = folder; PathSimulatedData = folder; PathWorkspace = folder;
            FileAlgorithmParameters = Path.Combine(folder, "AlgorithmParameters.xml");
            FileCorecoCalibration = Path.Combine(folder, "CorecoCalibration.xml");
            FileCorecoParameters = Path.Combine(folder, "CorecoParameters.xml");
            FileDiagnosticParameters = Path.Combine(folder, "DiagnosticParameters.xml");
            FileFirmwareCalibration = Path.Combine(folder, "FirmwareCalibration.xml");
            FileFirmwareParameters = Path.Combine(folder, "FirmwareParameters.txt");
            FileScanDefinitions = Path.Combine(folder, "ScanDefinitions.xml");
            FileFundusCameraConfiguration = Path.Combine(folder, "FundusCamera.ccf");
            FileOctCameraConfiguration = Path.Combine(folder, "OctCamera.ccf");
            IsChinrestSupported = IsCornealLensSupported = IsFixationSupported = IsFundusCameraSupported = true;
            IsIrisIlliminationSupported = IsOcularLensSupported = true;
            SimulatedMode = true;
        }

        /// <summary>Reads the configuration from an OctEngine.xml file.</summary>
        public OctEngineConfiguration(string fileName) : this() { Load(fileName); }

        public virtual string PathConfigurations { get; set; }
        public virtual string PathAnalysisData { get; set; }
        public virtual string PathGalvoTables { get; set; }
        public virtual string PathSimulatedData { get; set; }
        public virtual string PathWorkspace { get; set; }
        public virtual string FileAlgorithmParameters { get; set; }
        public virtual string FileCorecoCalibration { get; set; }
        public virtual string FileCorecoParameters { get; set; }
        public virtual string FileDiagnosticParameters { get; set; }
        public virtual string FileFirmwareCalibration { get; set; }
        public virtual string FileFirmwareParameters { get; set; }
        public virtual string FileScanDefinitions { get; set; }
        public virtual string FileFundusCameraConfiguration { get; set; }
        public virtual string FileOctCameraConfiguration { get; set; }
        public virtual bool IsAnteriorPatternReversed { get; set; }
        public virtual bool IsChinrestSupported { get; set; }
        public virtual bool IsCornealLensSupported { get; set; }
        public virtual bool IsFixationSupported { get; set; }
        public virtual bool IsFundusCameraSupported { get; set; }
        public virtual bool IsIrisIlliminationSupported { get; set; }
        public virtual bool IsOcularLensSupported { get; set; }
        public virtual bool IsScanMirrorX { get; set; }
        public virtual bool IsScanMirrorY { get; set; }
        public virtual bool IsXYSwapped { get; set; }
        public virtual bool SimulatedMode { get; set; }
        public virtual bool DoNotDeleteProcessedData { get; set; }

        /// <summary>
        /// Loads the file. A missing file gives FileNotFoundException; an element that names no property or holds a
        /// value of the wrong type gives InvalidDataException.
        /// </summary>
        public virtual void Load(string fileName)
        {
            if (!File.Exists(fileName)) throw new FileNotFoundException("Unable to find OCT engine configuration '" + fileName + "'.", fileName);
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            PathConfigurations = folder;
            var root = XDocument.Load(fileName).Root;
            foreach (var element in root.Elements())
            {
                var property = typeof(OctEngineConfiguration).GetProperty(element.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
                if (property == null || !property.CanWrite)
                    throw new InvalidDataException("Unknown setting '" + element.Name.LocalName + "' in " + fileName + ".");
                string text = element.Value.Trim();
                try
                {
                    if (property.PropertyType == typeof(string))
                        property.SetValue(this, Path.GetFullPath(Path.Combine(folder, Environment.ExpandEnvironmentVariables(text).Replace('\\', Path.DirectorySeparatorChar))), null);
                    else
                        property.SetValue(this, Convert.ChangeType(text, property.PropertyType, CultureInfo.InvariantCulture), null);
                }
                catch (FormatException ex)
                {
                    throw new InvalidDataException("Bad value '" + text + "' for " + element.Name.LocalName + " in " + fileName + ".", ex);
                }
            }
        }
    }

    /// <summary>Fundus camera defaults.</summary>
    public class FundusParameters
    {
        public double ScanWidthDegrees { get { return 36; } }
        public double ScanHeightDegrees { get { return 30; } }
        public int FrameWidth { get { return 512; } }
        public int FrameHeight { get { return 496; } }
    }

    /// <summary>OCT image defaults.</summary>
    public class OctParameters
    {
        public int ColorToMonoBlackLevelOffset { get { return 10; } }
        public int ColorToMonoWhiteLevelOffset { get { return -10; } }
        public double DefaultBrightness { get { return 0; } }
        public double DefaultContrast { get { return 1; } }
    }

    /// <summary>The engine's default parameters.</summary>
    public static class OctEngineParameters
    {
        static OctEngineParameters()
        {
            OctParameters = new OctParameters();
            FundusParameters = new FundusParameters();
            OctImageSettings = new ImageSettings(1, 0, 1, 2, 6, 6);
            FundusImageSettings = new ImageSettings(1, 0, 1, 2, 8.6, 10.32);
            LoReFoImageSettings = new ImageSettings(1, 0, 1, 2, 6, 10.3);
            PosteriorScanPatternSettings = new ScanPatternSettings(6, 0, 0.25, 0.047, 0, 0, 1, 1, 5, 128, 6, 6, 6, 6);
            AnteriorScanPatternSettings = new ScanPatternSettings(4, 0, 0.25, 0.047, 0, 0, 1, 1, 5, 128, 4, 4, 4, 4);
            FixationPosition = new System.Windows.Point(50, 50);
        }

        public static OctParameters OctParameters { get; private set; }
        public static FundusParameters FundusParameters { get; private set; }
        public static ImageSettings OctImageSettings { get; private set; }
        public static ImageSettings FundusImageSettings { get; private set; }
        public static ImageSettings LoReFoImageSettings { get; private set; }
        public static ScanPatternSettings PosteriorScanPatternSettings { get; private set; }
        public static ScanPatternSettings AnteriorScanPatternSettings { get; private set; }
        /// <summary>Fixation target position in percent of the display.</summary>
        public static System.Windows.Point FixationPosition { get; private set; }
    }
}

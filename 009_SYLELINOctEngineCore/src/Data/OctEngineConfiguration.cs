/*
 * Supplies the engine's configuration: folder and device-file paths, hardware capability flags and
 * the simulated-mode switch, plus fixed camera and image defaults. A new OctEngineConfiguration
 * starts from defaults rooted at the engine assembly's folder. The file constructor then calls
 * Load, which matches each root child element to a public property through reflection and
 * overwrites only the properties the file names. Because Load assigns through the properties, a
 * subclass's overridden setters run for every loaded value. OctEngineParameters builds its default
 * objects once, in its static constructor, and hands the same instances to every caller.
 */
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
        // Backing fields of the properties the constructor fills: it sets these, not the virtual properties, so that
        // a subclass that overrides the setters (the remote client's OctEngineConfigurationRemote) is not called early.
        string _pathConfigurations, _pathAnalysisData, _pathGalvoTables, _pathSimulatedData, _pathWorkspace,
            _fileAlgorithmParameters, _fileCorecoCalibration, _fileCorecoParameters, _fileDiagnosticParameters, _fileFirmwareCalibration,
            _fileFirmwareParameters, _fileScanDefinitions, _fileFundusCameraConfiguration, _fileOctCameraConfiguration;
        /// <summary>
        /// All six capability flags and SimulatedMode default to true. IsAnteriorPatternReversed,
        /// the mirror and swap flags and DoNotDeleteProcessedData have no backing field and default
        /// to false.
        /// </summary>
        bool _isChinrestSupported, _isCornealLensSupported, _isFixationSupported, _isFundusCameraSupported, _isIrisIlliminationSupported, _isOcularLensSupported, _simulatedMode;

        /// <summary>Defaults: every folder is the engine's own folder, all devices present, simulated hardware.</summary>
        public OctEngineConfiguration()
        {
            string folder = Path.GetDirectoryName(typeof(OctEngineConfiguration).Assembly.Location);
            _pathConfigurations = folder; _pathAnalysisData = folder; _pathGalvoTables = folder; _pathSimulatedData = folder; _pathWorkspace = folder;
            _fileAlgorithmParameters = Path.Combine(folder, "AlgorithmParameters.xml");
            _fileCorecoCalibration = Path.Combine(folder, "CorecoCalibration.xml");
            _fileCorecoParameters = Path.Combine(folder, "CorecoParameters.xml");
            _fileDiagnosticParameters = Path.Combine(folder, "DiagnosticParameters.xml");
            _fileFirmwareCalibration = Path.Combine(folder, "FirmwareCalibration.xml");
            _fileFirmwareParameters = Path.Combine(folder, "FirmwareParameters.txt");
            _fileScanDefinitions = Path.Combine(folder, "ScanDefinitions.xml");
            _fileFundusCameraConfiguration = Path.Combine(folder, "FundusCamera.ccf");
            _fileOctCameraConfiguration = Path.Combine(folder, "OctCamera.ccf");
            _isChinrestSupported = _isCornealLensSupported = _isFixationSupported = _isFundusCameraSupported = true;
            _isIrisIlliminationSupported = _isOcularLensSupported = true;
            _simulatedMode = true;
        }

        /// <summary>Reads the configuration from an OctEngine.xml file.</summary>
        public OctEngineConfiguration(string fileName) : this() { Load(fileName); }

        public virtual string PathConfigurations { get { return _pathConfigurations; } set { _pathConfigurations = value; } }
        public virtual string PathAnalysisData { get { return _pathAnalysisData; } set { _pathAnalysisData = value; } }
        public virtual string PathGalvoTables { get { return _pathGalvoTables; } set { _pathGalvoTables = value; } }
        public virtual string PathSimulatedData { get { return _pathSimulatedData; } set { _pathSimulatedData = value; } }
        public virtual string PathWorkspace { get { return _pathWorkspace; } set { _pathWorkspace = value; } }
        public virtual string FileAlgorithmParameters { get { return _fileAlgorithmParameters; } set { _fileAlgorithmParameters = value; } }
        public virtual string FileCorecoCalibration { get { return _fileCorecoCalibration; } set { _fileCorecoCalibration = value; } }
        public virtual string FileCorecoParameters { get { return _fileCorecoParameters; } set { _fileCorecoParameters = value; } }
        public virtual string FileDiagnosticParameters { get { return _fileDiagnosticParameters; } set { _fileDiagnosticParameters = value; } }
        public virtual string FileFirmwareCalibration { get { return _fileFirmwareCalibration; } set { _fileFirmwareCalibration = value; } }
        public virtual string FileFirmwareParameters { get { return _fileFirmwareParameters; } set { _fileFirmwareParameters = value; } }
        public virtual string FileScanDefinitions { get { return _fileScanDefinitions; } set { _fileScanDefinitions = value; } }
        public virtual string FileFundusCameraConfiguration { get { return _fileFundusCameraConfiguration; } set { _fileFundusCameraConfiguration = value; } }
        public virtual string FileOctCameraConfiguration { get { return _fileOctCameraConfiguration; } set { _fileOctCameraConfiguration = value; } }
        public virtual bool IsAnteriorPatternReversed { get; set; }
        public virtual bool IsChinrestSupported { get { return _isChinrestSupported; } set { _isChinrestSupported = value; } }
        public virtual bool IsCornealLensSupported { get { return _isCornealLensSupported; } set { _isCornealLensSupported = value; } }
        public virtual bool IsFixationSupported { get { return _isFixationSupported; } set { _isFixationSupported = value; } }
        public virtual bool IsFundusCameraSupported { get { return _isFundusCameraSupported; } set { _isFundusCameraSupported = value; } }
        public virtual bool IsIrisIlliminationSupported { get { return _isIrisIlliminationSupported; } set { _isIrisIlliminationSupported = value; } }
        public virtual bool IsOcularLensSupported { get { return _isOcularLensSupported; } set { _isOcularLensSupported = value; } }
        public virtual bool IsScanMirrorX { get; set; }
        public virtual bool IsScanMirrorY { get; set; }
        public virtual bool IsXYSwapped { get; set; }
        public virtual bool SimulatedMode { get { return _simulatedMode; } set { _simulatedMode = value; } }
        public virtual bool DoNotDeleteProcessedData { get; set; }

        /// <summary>
        /// Loads the file. A missing file gives FileNotFoundException; an element that names no property or holds a
        /// value of the wrong type gives InvalidDataException.
        /// </summary>
        public virtual void Load(string fileName)
        {
            // Nothing is changed before this check, so a missing file leaves every current value
            // in place.
            if (!File.Exists(fileName)) throw new FileNotFoundException("Unable to find OCT engine configuration '" + fileName + "'.", fileName);
            // Resolving to a full path first means a relative fileName still yields an absolute
            // base folder for the paths inside the file.
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            // Set before the elements are read, so a PathConfigurations element in the file
            // overrides it.
            PathConfigurations = folder;
            var root = XDocument.Load(fileName).Root;
            // Elements are applied in file order, so a repeated setting ends with its last value
            // and an absent one keeps its earlier value. An unknown or bad element throws partway
            // through, leaving the elements before it already applied.
            foreach (var element in root.Elements())
            {
                // The lookup is on OctEngineConfiguration itself and is case-sensitive. Element
                // names must therefore spell the property exactly, and a property that only a
                // subclass declares is reported as unknown.
                var property = typeof(OctEngineConfiguration).GetProperty(element.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
                if (property == null || !property.CanWrite)
                    throw new InvalidDataException("Unknown setting '" + element.Name.LocalName + "' in " + fileName + ".");
                // element.Value also joins the text of any nested elements; surrounding whitespace
                // is dropped.
                string text = element.Value.Trim();
                try
                {
                    // Every string property is treated as a path: environment variables are
                    // expanded, backslashes become the platform separator, and the result is
                    // resolved against the file's folder. Example: with the file in D:\Engine,
                    // Workspace gives D:\Engine\Workspace and ..\Data gives D:\Data. A rooted
                    // value is kept as is, because Path.Combine returns its second argument then,
                    // and an empty value gives the folder itself.
                    if (property.PropertyType == typeof(string))
                        property.SetValue(this, Path.GetFullPath(Path.Combine(folder, Environment.ExpandEnvironmentVariables(text).Replace('\\', Path.DirectorySeparatorChar))), null);
                    else
                        property.SetValue(this, Convert.ChangeType(text, property.PropertyType, CultureInfo.InvariantCulture), null);
                }
                catch (FormatException ex)
                {
                    // Only FormatException is wrapped. For the bool settings, Convert.ChangeType
                    // accepts True or False in any letter case, and a value such as 1 or yes lands
                    // here. Other exceptions, such as one for illegal path characters, pass
                    // through unwrapped.
                    throw new InvalidDataException("Bad value '" + text + "' for " + element.Name.LocalName + " in " + fileName + ".", ex);
                }
            }
        }
    }

    /// <summary>Fundus camera defaults.</summary>
    public class FundusParameters
    {
        /// <summary>
        /// The getters return constants: a 36 by 30 degree field in a 512 by 496 frame, which
        /// nothing can change at run time.
        /// </summary>
        public double ScanWidthDegrees { get { return 36; } }
        public double ScanHeightDegrees { get { return 30; } }
        public int FrameWidth { get { return 512; } }
        public int FrameHeight { get { return 496; } }
    }

    /// <summary>OCT image defaults.</summary>
    public class OctParameters
    {
        /// <summary>
        /// Constants; DefaultBrightness and DefaultContrast match the ImageSettings field defaults
        /// of 0 and 1.
        /// </summary>
        public int ColorToMonoBlackLevelOffset { get { return 10; } }
        public int ColorToMonoWhiteLevelOffset { get { return -10; } }
        public double DefaultBrightness { get { return 0; } }
        public double DefaultContrast { get { return 1; } }
    }

    /// <summary>The engine's default parameters.</summary>
    public static class OctEngineParameters
    {
        /// <summary>
        /// Runs once, before the first use of any member, so all callers share these instances.
        /// </summary>
        static OctEngineParameters()
        {
            OctParameters = new OctParameters();
            FundusParameters = new FundusParameters();
            // Arguments are contrast, brightness and gamma, then depth, width and height in mm.
            // OCT images default to 2 mm deep and 6 by 6 mm, so DepthMicrons is 2000 and
            // WidthMicrons 6000.
            OctImageSettings = new ImageSettings(1, 0, 1, 2, 6, 6);
            FundusImageSettings = new ImageSettings(1, 0, 1, 2, 8.6, 10.32);
            LoReFoImageSettings = new ImageSettings(1, 0, 1, 2, 6, 10.3);
            PosteriorScanPatternSettings = new ScanPatternSettings(6, 0, 0.25, 0.047, 0, 0, 1, 1, 5, 128, 6, 6, 6, 6);
            AnteriorScanPatternSettings = new ScanPatternSettings(4, 0, 0.25, 0.047, 0, 0, 1, 1, 5, 128, 4, 4, 4, 4);
            // 50, 50 is the middle of the display in the percent units given below.
            FixationPosition = new System.Windows.Point(50, 50);
        }

        public static OctParameters OctParameters { get; private set; }
        public static FundusParameters FundusParameters { get; private set; }
        /// <summary>
        /// The setter is private, but the ImageSettings object itself is mutable and shared.
        /// Changing its brightness or subscribing to it therefore affects every user; copy it with
        /// the ImageSettings copy constructor for per-image settings.
        /// </summary>
        public static ImageSettings OctImageSettings { get; private set; }
        public static ImageSettings FundusImageSettings { get; private set; }
        public static ImageSettings LoReFoImageSettings { get; private set; }
        public static ScanPatternSettings PosteriorScanPatternSettings { get; private set; }
        public static ScanPatternSettings AnteriorScanPatternSettings { get; private set; }
        /// <summary>Fixation target position in percent of the display.</summary>
        public static System.Windows.Point FixationPosition { get; private set; }
    }
}

/*
 * Mirrors the engine configuration as a data contract of file names, paths and feature flags, so
 * it can cross the service boundary. The constructor takes a snapshot of an
 * OctEngineConfiguration, and AssignToOctEngineConfiguration copies the values back onto an
 * existing one, field by field, with no validation. Each property is a data member under its own
 * name, so renaming one changes the wire contract that both sides must share.
 */
using System.Runtime.Serialization;

using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Devices;


namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class OctEngineConfigurationData
    {
        /// <summary>
        /// Produces an empty configuration, with every string null and every flag false, to be
        /// filled property by property.
        /// </summary>
        public OctEngineConfigurationData()
        {
        }

        /// <summary>
        /// Copies all 26 values from the source; a null source throws NullReferenceException on the
        /// first read.
        /// </summary>
        public OctEngineConfigurationData(OctEngineConfiguration octEngineConfiguration)
        {
            this.DoNotDeleteProcessedData = octEngineConfiguration.DoNotDeleteProcessedData;
            this.FileAlgorithmParameters = octEngineConfiguration.FileAlgorithmParameters;
            this.FileCorecoCalibration = octEngineConfiguration.FileCorecoCalibration;
            this.FileCorecoParameters = octEngineConfiguration.FileCorecoParameters;
            this.FileDiagnosticParameters = octEngineConfiguration.FileDiagnosticParameters;
            this.FileFirmwareCalibration = octEngineConfiguration.FileFirmwareCalibration;
            this.FileFirmwareParameters = octEngineConfiguration.FileFirmwareParameters;
            this.FileFundusCameraConfiguration = octEngineConfiguration.FileFundusCameraConfiguration;
            this.FileOctCameraConfiguration = octEngineConfiguration.FileOctCameraConfiguration;
            this.FileScanDefinitions = octEngineConfiguration.FileScanDefinitions;
            this.IsAnteriorPatternReversed = octEngineConfiguration.IsAnteriorPatternReversed;
            this.IsChinrestSupported = octEngineConfiguration.IsChinrestSupported;
            this.IsCornealLensSupported = octEngineConfiguration.IsCornealLensSupported;
            this.IsFixationSupported = octEngineConfiguration.IsFixationSupported;
            this.IsFundusCameraSupported = octEngineConfiguration.IsFundusCameraSupported;
            // The core property and this contract's member are spelled differently, so the two are
            // paired by hand here and in the assign method.
            this.IsIrisIlluminationSupported = octEngineConfiguration.IsIrisIlliminationSupported;
            this.IsOcularLensSupported = octEngineConfiguration.IsOcularLensSupported;
            this.IsScanMirrorX = octEngineConfiguration.IsScanMirrorX;
            this.IsScanMirrorY = octEngineConfiguration.IsScanMirrorY;
            this.IsXYSwapped = octEngineConfiguration.IsXYSwapped;
            this.PathAnalysisData = octEngineConfiguration.PathAnalysisData;
            this.PathConfigurations = octEngineConfiguration.PathConfigurations;
            this.PathGalvoTables = octEngineConfiguration.PathGalvoTables;
            this.PathSimulatedData = octEngineConfiguration.PathSimulatedData;
            this.PathWorkspace = octEngineConfiguration.PathWorkspace;
            this.SimulatedMode = octEngineConfiguration.SimulatedMode;

        }

        /// <summary>
        /// Not symmetric with the constructor: FileCorecoParameters, FileFundusCameraConfiguration,
        /// FileOctCameraConfiguration and PathConfigurations are not written back, so the target
        /// keeps its own values for them.
        /// </summary>
        public void AssignToOctEngineConfiguration(ref OctEngineConfiguration octEngineConfiguration)
        {
            // Because the parameter is passed by ref, these assignments reach the caller's
            // variable even if OctEngineConfiguration is a value type; for a reference type they
            // change the shared object directly.
            octEngineConfiguration.DoNotDeleteProcessedData = this.DoNotDeleteProcessedData;
            octEngineConfiguration.FileAlgorithmParameters = this.FileAlgorithmParameters;
            octEngineConfiguration.FileCorecoCalibration = this.FileCorecoCalibration;
            octEngineConfiguration.FileDiagnosticParameters = this.FileDiagnosticParameters;
            octEngineConfiguration.FileFirmwareCalibration = this.FileFirmwareCalibration;
            octEngineConfiguration.FileFirmwareParameters = this.FileFirmwareParameters;
            octEngineConfiguration.FileScanDefinitions = this.FileScanDefinitions;
            octEngineConfiguration.IsAnteriorPatternReversed = this.IsAnteriorPatternReversed;
            octEngineConfiguration.IsChinrestSupported = this.IsChinrestSupported;
            octEngineConfiguration.IsCornealLensSupported = this.IsCornealLensSupported;
            octEngineConfiguration.IsFixationSupported = this.IsFixationSupported;
            octEngineConfiguration.IsFundusCameraSupported = this.IsFundusCameraSupported;
            // The same hand-made pairing of differently spelled names as in the constructor.
            octEngineConfiguration.IsIrisIlliminationSupported = this.IsIrisIlluminationSupported;
            octEngineConfiguration.IsOcularLensSupported = this.IsOcularLensSupported;
            octEngineConfiguration.IsScanMirrorX = this.IsScanMirrorX;
            octEngineConfiguration.IsScanMirrorY = this.IsScanMirrorY;
            octEngineConfiguration.IsXYSwapped = this.IsXYSwapped;
            octEngineConfiguration.PathAnalysisData = this.PathAnalysisData;
            octEngineConfiguration.PathGalvoTables = this.PathGalvoTables;
            octEngineConfiguration.PathSimulatedData = this.PathSimulatedData;
            octEngineConfiguration.PathWorkspace = this.PathWorkspace;
            octEngineConfiguration.SimulatedMode = this.SimulatedMode;
        }

        [DataMember]
        public bool DoNotDeleteProcessedData { get; set; }


        /// <summary>
        /// File name strings pass through unchanged in both directions: null stays null, and no
        /// path is resolved or checked.
        /// </summary>
        [DataMember]
        public string FileAlgorithmParameters { get; set; }


        [DataMember]
        public string FileCorecoCalibration { get; set; }


        /// <summary>
        /// AssignToOctEngineConfiguration does not map this member.
        /// </summary>
        [DataMember]
        public string FileCorecoParameters { get; set; }

        [DataMember]
        public string FileDiagnosticParameters { get; set; }


        [DataMember]
        public string FileFirmwareCalibration { get; set; }


        [DataMember]
        public string FileFirmwareParameters { get; set; }


        [DataMember]
        public string FileFundusCameraConfiguration { get; set; }


        [DataMember]
        public string FileOctCameraConfiguration { get; set; }


        [DataMember]
        public string FileScanDefinitions { get; set; }


        [DataMember]
        public bool IsAnteriorPatternReversed { get; set; }


        [DataMember]
        public bool IsChinrestSupported { get; set; }


        [DataMember]
        public bool IsCornealLensSupported { get; set; }


        [DataMember]
        public bool IsFixationSupported { get; set; }


        [DataMember]
        public bool IsFundusCameraSupported { get; set; }

        /// <summary>
        /// The wire name keeps this spelling, not the one used by the core property.
        /// </summary>
        [DataMember]
        public bool IsIrisIlluminationSupported { get; set; }

        [DataMember]
        public bool IsOcularLensSupported { get; set; }

        [DataMember]
        public bool IsScanMirrorX { get; set; }

        [DataMember]
        public bool IsScanMirrorY { get; set; }

        [DataMember]
        public bool IsXYSwapped { get; set; }


        /// <summary>
        /// Path strings are copied as given, with no check that the directories exist.
        /// </summary>
        [DataMember]
        public string PathAnalysisData { get; set; }

        [DataMember]
        public string PathConfigurations { get; set; }

        [DataMember]
        public string PathGalvoTables { get; set; }

        [DataMember]
        public string PathSimulatedData { get; set; }

        [DataMember]
        public string PathWorkspace { get; set; }


        /// <summary>
        /// Copied in both directions like the flags; the contract itself does not act on it.
        /// </summary>
        [DataMember]
        public bool SimulatedMode { get; set; }

    }
}

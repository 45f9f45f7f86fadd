using System;
using System.Collections;
using System.Collections.Generic;
using SYLELIN.OctEngine.Core;

namespace SYLELIN.SDOCT.ProtocolManagement
{
    /// <summary>
    /// A scan protocol: the scan types offered for each eye, and the exam status that counts how
    /// often each was used.
    /// </summary>
    public class FrodoProtocol
    {
        public FrodoProtocol(string name, List<FrodoScanType> odScans, List<FrodoScanType> osScans)
        {
            Name = name;
            FrodoODScans = odScans;
            FrodoOSScans = osScans;
            ExamStatus = new ExamStatus();
            foreach (FrodoScanType scan in odScans)
                ExamStatus.ODScans.Add(new FrodoScanTypeStatus(scan));
            foreach (FrodoScanType scan in osScans)
                ExamStatus.OSScans.Add(new FrodoScanTypeStatus(scan));
        }

        public string Name { get; private set; }
        public List<FrodoScanType> FrodoODScans { get; private set; }
        public List<FrodoScanType> FrodoOSScans { get; private set; }
        public ExamStatus ExamStatus { get; private set; }
    }

    /// <summary>One scan type of a protocol and its acquisition parameters.</summary>
    [Serializable]
    public class FrodoScanType
    {
        public FrodoScanType(string name, AcquisitionProtocol acquisitionProtocol)
        {
            Name = name;
            Parameters = new FrodoScanParameters(acquisitionProtocol);
        }

        public string Name { get; private set; }
        public FrodoScanParameters Parameters { get; private set; }
    }

    [Serializable]
    public class FrodoScanParameters
    {
        public FrodoScanParameters(AcquisitionProtocol acquisitionProtocol)
        {
            AcquisitionProtocol = acquisitionProtocol;
        }

        public AcquisitionProtocol AcquisitionProtocol { get; private set; }
    }

    /// <summary>
    /// How a scan type is acquired: the engine's pattern type and the pattern's geometry in mm
    /// (a cube is LengthMm by WidthMm; raster and radial patterns have LineCount lines of LengthMm).
    /// </summary>
    [Serializable]
    public class AcquisitionProtocol
    {
        public AcquisitionProtocol(PatternType patternType, float lengthMm, float widthMm, int lineCount, float spacingMm, float rotationDegrees)
        {
            PatternType = patternType;
            LengthMm = lengthMm;
            WidthMm = widthMm;
            LineCount = lineCount;
            SpacingMm = spacingMm;
            RotationDegrees = rotationDegrees;
        }

        public PatternType PatternType { get; private set; }
        public float LengthMm { get; private set; }
        public float WidthMm { get; private set; }
        public int LineCount { get; private set; }
        public float SpacingMm { get; private set; }
        public float RotationDegrees { get; private set; }
    }

    /// <summary>A scan type of the exam with the number of times it has been acquired.</summary>
    public class FrodoScanTypeStatus
    {
        public FrodoScanType frodoScan;

        public FrodoScanTypeStatus(FrodoScanType scan)
        {
            frodoScan = scan;
        }

        public int UseCount { get; set; }
    }

    public class FrodoScanTypeStatusList : CollectionBase
    {
        public FrodoScanTypeStatus this[int index]
        {
            get { return ((FrodoScanTypeStatus)(List[index])); }
        }

        public int Add(FrodoScanTypeStatus val)
        {
            return List.Add(val);
        }
    }

    /// <summary>The per-eye status of every scan type of an exam.</summary>
    public class ExamStatus
    {
        public ExamStatus()
        {
            ODScans = new FrodoScanTypeStatusList();
            OSScans = new FrodoScanTypeStatusList();
        }

        public FrodoScanTypeStatusList ODScans { get; private set; }
        public FrodoScanTypeStatusList OSScans { get; private set; }
    }

    /// <summary>The unique keys of a protocol record (see FrodoAnalysis.MatchByUniqueKeys).</summary>
    public class ProtocolKey
    {
        public string code;
        public string version;
        public string designator;
        public string schemeVersion;
        public string creatorUID;
    }
}

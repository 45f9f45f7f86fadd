using System;
using System.Collections;
using SYLELIN.SDOCT.CDMLight;
using SYLELIN.SDOCT.ProtocolManagement;

namespace SYLELIN.SDOCT.Acquisition.SDOCTAcquisition
{
    /// <summary>A scan the operator can choose, defined by a protocol's scan type.</summary>
    public interface IScanDefinition
    {
        string Name { get; }
        FrodoScanType FrodoScan { get; }
    }

    public class ScanDefinition : IScanDefinition
    {
        public ScanDefinition(FrodoScanType frodoScan)
        {
            if (frodoScan == null) throw new ArgumentNullException("frodoScan");
            FrodoScan = frodoScan;
        }

        public string Name
        {
            get { return FrodoScan.Name; }
        }

        public FrodoScanType FrodoScan { get; private set; }
    }

    public class ScanDefinitionList : CollectionBase
    {
        public ScanDefinition this[int index]
        {
            get { return ((ScanDefinition)(List[index])); }
        }

        public int Add(ScanDefinition val)
        {
            return List.Add(val);
        }
    }

    /// <summary>The named set of scans offered to the operator.</summary>
    public class ScanProtocol
    {
        public ScanProtocol(string name, ScanDefinitionList scanDefinitions)
        {
            Name = name;
            ScanDefinitions = scanDefinitions;
        }

        public string Name { get; private set; }
        public ScanDefinitionList ScanDefinitions { get; private set; }
    }

    /// <summary>The ID of a saved acquisition (its database record number).</summary>
    public class AcquisitionID
    {
        public AcquisitionID(long recordID)
        {
            RecordID = recordID;
        }

        public long RecordID { get; private set; }
    }

    /// <summary>A saved scan that later scans of the same eye are repeated against.</summary>
    public class ReferenceScanInfo
    {
        public ReferenceScanInfo(AcquisitionModel acquisitionModel)
        {
            AcquisitionModel = acquisitionModel;
        }

        public AcquisitionModel AcquisitionModel { get; private set; }
    }

    /// <summary>The person being scanned, as far as the scanner needs to know.</summary>
    public class Subject
    {
        public Subject(RefractiveIndices refractiveIndices)
        {
            RefractiveIndices = refractiveIndices;
        }

        public RefractiveIndices RefractiveIndices { get; private set; }
    }

    /// <summary>Each eye's refraction (sphere, in dioptres) and whether it is known.</summary>
    public class RefractiveIndices
    {
        public RefractiveIndices(double od, double os, bool odValid, bool osValid)
        {
            OD = od;
            OS = os;
            ODValid = odValid;
            OSValid = osValid;
        }

        public double OD { get; private set; }
        public double OS { get; private set; }
        public bool ODValid { get; private set; }
        public bool OSValid { get; private set; }
    }
}

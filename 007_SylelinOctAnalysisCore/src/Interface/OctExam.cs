using System;

namespace Sylelin.Oct.Analysis.Interface
{
    public enum OctDeviceType
    {
        CirrusHD_OCT,
    }

    public enum LateralityType
    {
        OD,
        OS,
    }

    /// <summary>The patient of an exam; a null DateOfBirth means the birth date is unknown.</summary>
    public class Patient
    {
        public DateTime? DateOfBirth { get; set; }
    }

    /// <summary>One OCT exam as the analysis library sees it: the cube, its physical size in µm and who and when.</summary>
    public class OctExam
    {
        public OctDeviceType CreatorVersionType { get; set; }
        public Patient Patient { get; set; }
        public OctImageSequence Cube { get; set; }
        public int ScanDepth { get; set; }
        public int ScanHeight { get; set; }
        public int ScanWidth { get; set; }
        public LateralityType Laterality { get; set; }
        public DateTime AcquisitionDate { get; set; }
    }
}

/*
 * Converts a core ScanDefinition to a WCF data contract and back. The nested alignment overlay and
 * alignment pattern are converted into their own data contracts in both directions. Several
 * members are private but still marked as DataMembers. DataContractSerializer reads and writes
 * such members, so they travel on the wire even though outside code can set them only through the
 * copying constructor.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using SYLELIN.OctEngine.Core;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContractAttribute]
    public class ScanDefinitionData
    {
        public ScanDefinitionData(ScanDefinition scanDefinition)
        {
            AcquisitionFile = scanDefinition.AcquisitionFile;
            // The overlay is optional: a null source overlay stays null here, and ToScanDefinition
            // turns it back into null.
            AlignmentOverlayDefinition = scanDefinition.AlignmentOverlay == null
                ? null
                : new AlignmentOverlayDefinitionData(scanDefinition.AlignmentOverlay);
            AlignmentOverlayType = scanDefinition.AlignmentOverlayType;

            // Unlike the overlay, the pattern is converted without a null check, so the source
            // definition must carry an AlignmentPattern; ToScanDefinition likewise calls into it
            // directly.
            AlignmentPattern = new AlignmentPatternDefinitionData(scanDefinition.AlignmentPattern);
            AlignmentPatternType = scanDefinition.AlignmentPatternType;
            Category = scanDefinition.Category;
            FixationPosition = scanDefinition.FixationPosition;
            IsAnterior = scanDefinition.IsAnterior;
            Type = scanDefinition.Type;
            CameraMode = scanDefinition.CameraMode;
            UseHighPower = scanDefinition.UseHighPower;

            AcquisitionFile_Panoptes = scanDefinition.AcquisitionFile_Panoptes;
        }

        public ScanDefinition ToScanDefinition()
        {
            // Type goes to the constructor and is set again in the initializer. Initializers run
            // after the constructor, so the property values listed here are the ones the result
            // keeps.
            ScanDefinition result =
                new ScanDefinition(Type)
                {
                    AcquisitionFile = AcquisitionFile,
                    AlignmentOverlay =
                        AlignmentOverlayDefinition == null ? null : AlignmentOverlayDefinition.ToAlignmentOverlayDefinition(),
                    AlignmentOverlayType = AlignmentOverlayType,
                    AlignmentPattern = AlignmentPattern.ToAlignmentPatternDefinition(),
                    AlignmentPatternType = AlignmentPatternType,
                    Category = Category,
                    FixationPosition = FixationPosition,
                    IsAnterior = IsAnterior,
                    Type = Type,
                    AcquisitionFile_Panoptes = AcquisitionFile_Panoptes,
                    CameraMode = CameraMode,
                    UseHighPower = UseHighPower
                };
            return result;
        }

        [DataMemberAttribute]
        public string AcquisitionFile { get; set; }

        [DataMemberAttribute]
        public AlignmentOverlayDefinitionData AlignmentOverlayDefinition { get; set; }

        [DataMemberAttribute]
        public AlignmentOverlayType AlignmentOverlayType { get; set; }

        [DataMemberAttribute]
        private AlignmentPatternDefinitionData AlignmentPattern { get; set; }

        [DataMemberAttribute]
        private AlignmentPatternType AlignmentPatternType { get; set; }

        [DataMemberAttribute]
        private ScanCategory Category { get; set; }

        /// <summary>
        /// System.Windows.Point is a struct, so the fixation position serializes as a value and is
        /// never null.
        /// </summary>
        [DataMemberAttribute]
        private Point FixationPosition { get; set; }

        [DataMemberAttribute]
        private bool IsAnterior { get; set; }

        [DataMemberAttribute]
        private PatternType Type { get; set; }

        [DataMemberAttribute]
        public string AcquisitionFile_Panoptes { get; set; }

        [DataMemberAttribute]
        public int CameraMode { get; set; }

        [DataMemberAttribute]
        public bool UseHighPower { get; set; }
    }
}

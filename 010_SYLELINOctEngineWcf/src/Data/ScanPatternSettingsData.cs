/*
 * Converts ScanPatternSettings to and from a WCF data contract holding fourteen numeric values:
 * pattern sizes, spacing, offsets, scales and raster line counts. The parameterless constructor
 * yields an empty instance. The other constructor copies each value from a core settings object.
 * ToScanPatternSettings passes all fourteen values back through the core type's positional
 * constructor, so rebuilding depends on argument order rather than on names.
 */
using System.Runtime.Serialization;
using SYLELIN.OctEngine.Core;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContractAttribute]
    public class ScanPatternSettingsData
    {
        /// <summary>
        /// Length is private and nothing else here sets it, so an instance made this way keeps
        /// Length at 0.0 unless the serializer fills it.
        /// </summary>
        public ScanPatternSettingsData()
        {
        }

        public ScanPatternSettingsData(ScanPatternSettings scanPatternSettings)
        {
            DefaultPatternHeightMMAcquisition = scanPatternSettings.DefaultPatternHeightMMAcquisition;
            DefaultPatternWidthMMAcquisition = scanPatternSettings.DefaultPatternWidthMMAcquisition;
            DefaultPatternHeightMMAlignment = scanPatternSettings.DefaultPatternHeightMMAlignment;
            DefaultPatternWidthMMAlignment = scanPatternSettings.DefaultPatternWidthMMAlignment;
            Length = scanPatternSettings.Length;
            Rotation = scanPatternSettings.Rotation;
            AlignmentSpacing = scanPatternSettings.AlignmentSpacing;
            AcquisitionSpacing = scanPatternSettings.AcquisitionSpacing;
            XOffsetMM = scanPatternSettings.XOffsetMM;
            XScaleAcquisition = scanPatternSettings.XScaleAcquisition;
            YOffsetMM = scanPatternSettings.YOffsetMM;
            YScaleAcquisition = scanPatternSettings.YScaleAcquisition;
            NumberOfAcquisitionRasterLines = scanPatternSettings.NumberOfAcquisitionRasterLines;
            // The contract member keeps the spelling NumberOfAlignemntRasterLines. DataMember uses
            // the property name as the serialized name by default, so renaming it would change
            // what goes on the wire.
            NumberOfAlignemntRasterLines = scanPatternSettings.NumberOfAlignmentRasterLines;
        }

        public ScanPatternSettings ToScanPatternSettings()
        {
            // The order here differs from the property order in this class: X before Y for offsets
            // and scales, alignment before acquisition for line counts, and widths before heights.
            // Most arguments are doubles, so swapping two of them would still compile and would
            // quietly exchange the values.
            return new ScanPatternSettings(
                       Length,
                       Rotation,
                       AlignmentSpacing,
                       AcquisitionSpacing,
                       XOffsetMM,
                       YOffsetMM,
                       XScaleAcquisition,
                       YScaleAcquisition,
                       NumberOfAlignemntRasterLines,
                       NumberOfAcquisitionRasterLines,
                       DefaultPatternWidthMMAcquisition,
                       DefaultPatternWidthMMAlignment,
                       DefaultPatternHeightMMAcquisition,
                       DefaultPatternHeightMMAlignment);
        }

        [DataMemberAttribute]
        public int NumberOfAlignemntRasterLines { get; set; }

        [DataMemberAttribute]
        public int NumberOfAcquisitionRasterLines { get; set; }

        [DataMemberAttribute]
        public double DefaultPatternHeightMMAcquisition { get; set; }

        [DataMemberAttribute]
        public double DefaultPatternWidthMMAcquisition { get; set; }

        [DataMemberAttribute]
        public double DefaultPatternHeightMMAlignment { get; set; }

        [DataMemberAttribute]
        public double DefaultPatternWidthMMAlignment { get; set; }

        /// <summary>
        /// Private, so only the copying constructor and the serializer ever assign it.
        /// </summary>
        [DataMemberAttribute]
        private double Length { get; set; }

        [DataMemberAttribute]
        public int Rotation { get; set; }

        [DataMemberAttribute]
        public double AlignmentSpacing { get; set; }

        [DataMemberAttribute]
        public double AcquisitionSpacing { get; set; }

        [DataMemberAttribute]
        public double XOffsetMM { get; set; }

        [DataMemberAttribute]
        public double XScaleAcquisition { get; set; }

        [DataMemberAttribute]
        public double YOffsetMM { get; set; }

        [DataMemberAttribute]
        public double YScaleAcquisition { get; set; }
    }
}

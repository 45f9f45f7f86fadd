/*
 * Converts repeat-scan settings between the core RepeatScanSettings and a serializable contract.
 * The constructor copies motor positions, the fixation point, overlay sizes and the pattern type,
 * and it wraps each nested image-settings and scan-pattern object in its own contract type when
 * present. ToRepeatScanSettings builds a fresh RepeatScanSettings, creating new nested objects and
 * converting any frame images through ToFrameData. The three frame images are never taken from the
 * source, so they reach ToRepeatScanSettings only if they are set on this object afterwards or
 * received through deserialization.
 */
using System.Runtime.Serialization;

using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Devices;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class RepeatScanSettingsData
    {
        /// <summary>
        /// A null repeatScanSettings throws NullReferenceException on the first read; each nested
        /// settings object that is null stays null here.
        /// </summary>
        public RepeatScanSettingsData(RepeatScanSettings repeatScanSettings)
        {
            this.ChinXPosition = repeatScanSettings.ChinXPosition;
            this.ChinYPosition = repeatScanSettings.ChinYPosition;
            this.ChinZPosition = repeatScanSettings.ChinZPosition;

            this.FixationPosition = repeatScanSettings.FixationPosition;

            // Always null after construction, whatever the source holds; the same applies to
            // LoReFoImage and OctEnfaceImage below.
            this.FundusImage = null;
            // With no else branch, FundusImageSettings keeps its default of null, which is the
            // same outcome as the explicit else branches for the other settings.
            if (repeatScanSettings.FundusImageSettings != null)
            {
                this.FundusImageSettings = new ImageSettingsData(repeatScanSettings.FundusImageSettings);
            }

            this.LoReFoImage = null;
            if (repeatScanSettings.LoReFoImageSettings != null)
            {
                this.LoReFoImageSettings = new ImageSettingsData(repeatScanSettings.LoReFoImageSettings);
            }
            else
            {
                this.LoReFoImageSettings = null;
            }

            this.OctEnfaceImage = null;
            if (repeatScanSettings.OctImageSettings != null)
            {
                this.OctImageSettings = new ImageSettingsData(repeatScanSettings.OctImageSettings);
            }
            else
            {
                this.OctImageSettings = null;
            }

            this.OcularLensPosition = repeatScanSettings.OcularLensPosition;

            // Property names differ between the two types (Millimeter here, Mm in the core), so
            // the pairing is done by hand in both directions.
            this.OverlayImageDisplayHeightMillimeter = repeatScanSettings.OverlayImageDisplayHeightMm;
            
            this.OverlayImageDisplayWidthMillimeter = repeatScanSettings.OverlayImageDisplayWidthMm;
            
            if (repeatScanSettings.OverlayImageSettings != null)
            {
                this.OverlayImageSettings = new ImageSettingsData(repeatScanSettings.OverlayImageSettings);
            }
            else
            {
                this.OverlayImageSettings = null;
            }

            this.Polarization1Position = repeatScanSettings.Polarization1Position;
            this.Polarization2Position = repeatScanSettings.Polarization2Position;

            this.ReferenceArmOffsetForEnhancedDepth = repeatScanSettings.ReferenceArmOffsetForEnhancedDepth;
            this.ReferenceArmPosition = repeatScanSettings.ReferenceArmPosition;

            this.RepeatOverlayImageType = repeatScanSettings.RepeatOverlayImageType;

            // Conversion of the scan pattern is delegated to ScanPatternSettingsData, both here
            // and in ToRepeatScanSettings.
            if (repeatScanSettings.ScanPatternSettings != null)
            {
                this.ScanPatternSettings = new ScanPatternSettingsData(repeatScanSettings.ScanPatternSettings);
            }
            else
            {
                this.ScanPatternSettings = null;
            }

            this.PatternType = repeatScanSettings.PatternType;
        }


        /// <summary>
        /// Each call builds a new RepeatScanSettings with new ImageSettings objects, so changing
        /// the result's image settings does not touch this contract's image settings.
        /// </summary>
        public RepeatScanSettings ToRepeatScanSettings()
        {
            var repeatScanSettings
                = new RepeatScanSettings();

            repeatScanSettings.ChinXPosition = this.ChinXPosition;
            repeatScanSettings.ChinYPosition = this.ChinYPosition;
            repeatScanSettings.ChinZPosition = this.ChinZPosition;

            repeatScanSettings.FixationPosition = this.FixationPosition;

            // Frames are converted only when present; a null frame gives a null image, not an
            // empty one.
            if (FundusImage != null)
            {
                repeatScanSettings.FundusImage = this.FundusImage.ToFrameData();
            }
            else
            {
                repeatScanSettings.FundusImage = null;
            }

            if (this.FundusImageSettings != null)
            {
                // The fresh ImageSettings receives only the eight values that
                // AssignToImageSettings writes, so the micron values held in FundusImageSettings
                // are not set on it; the same applies to the other three image settings.
                repeatScanSettings.FundusImageSettings = new ImageSettings();
                this.FundusImageSettings.AssignToImageSettings(repeatScanSettings.FundusImageSettings);
            }
            else
            {
                repeatScanSettings.FundusImageSettings = null;
            }

            if (LoReFoImage != null)
            {
                repeatScanSettings.LoReFoImage = LoReFoImage.ToFrameData();
            }
            else
            {
                repeatScanSettings.LoReFoImage = null;
            }

            if (this.LoReFoImageSettings != null)
            {
                repeatScanSettings.LoReFoImageSettings = new ImageSettings();
                this.LoReFoImageSettings.AssignToImageSettings(repeatScanSettings.LoReFoImageSettings);
            }
            else
            {
                repeatScanSettings.LoReFoImageSettings = null;
            }

            if (this.OctEnfaceImage != null)
            {
                repeatScanSettings.OctEnfaceImage = this.OctEnfaceImage.ToFrameData();
            }
            else
            {
                repeatScanSettings.OctEnfaceImage = null;
            }

            if (this.OctImageSettings != null)
            {
                repeatScanSettings.OctImageSettings = new ImageSettings();
                this.OctImageSettings.AssignToImageSettings(repeatScanSettings.OctImageSettings);
            }
            else
            {
                repeatScanSettings.OctImageSettings = null;
            }

            repeatScanSettings.OcularLensPosition = this.OcularLensPosition;

            repeatScanSettings.OverlayImageDisplayHeightMm = this.OverlayImageDisplayHeightMillimeter;
            repeatScanSettings.OverlayImageDisplayWidthMm = this.OverlayImageDisplayWidthMillimeter;

            if (this.OverlayImageSettings != null)
            {
                repeatScanSettings.OverlayImageSettings = new ImageSettings();
                this.OverlayImageSettings.AssignToImageSettings(repeatScanSettings.OverlayImageSettings);
            }
            else
            {
                repeatScanSettings.OverlayImageSettings = null;
            }

            repeatScanSettings.Polarization1Position = this.Polarization1Position;
            repeatScanSettings.Polarization2Position = this.Polarization2Position;

            repeatScanSettings.ReferenceArmOffsetForEnhancedDepth = this.ReferenceArmOffsetForEnhancedDepth;
            repeatScanSettings.ReferenceArmPosition = this.ReferenceArmPosition;

            repeatScanSettings.RepeatOverlayImageType = this.RepeatOverlayImageType;

            if (this.ScanPatternSettings != null)
            {
                repeatScanSettings.ScanPatternSettings = this.ScanPatternSettings.ToScanPatternSettings();
            }
            else
            {
                repeatScanSettings.ScanPatternSettings = null;
            }

            repeatScanSettings.PatternType = this.PatternType;

            return repeatScanSettings;

        }


        [DataMember]
        public int ChinXPosition { get; set; }


        [DataMember]
        public int ChinYPosition { get; set; }

        [DataMember]
        public int ChinZPosition { get; set; }


        /// <summary>
        /// System.Windows.Point is a struct, so the fixation position is copied by value in both
        /// directions.
        /// </summary>
        [DataMember]
        public System.Windows.Point FixationPosition { get; set; }


        /// <summary>
        /// Not filled by the constructor; it holds a frame only when a caller sets it or a
        /// deserialized message carries one.
        /// </summary>
        [DataMember]
        public FrameDataData FundusImage { get; set; }


        [DataMember]
        public ImageSettingsData FundusImageSettings { get; set; }


        [DataMember]
        public FrameDataData LoReFoImage { get; set; }


        [DataMember]
        public ImageSettingsData LoReFoImageSettings { get; set; }


        [DataMember]
        public FrameDataData OctEnfaceImage { get; set; }


        [DataMember]
        public ImageSettingsData OctImageSettings { get; set; }


        [DataMember]
        public int OcularLensPosition { get; set; }


        [DataMember]
        public double OverlayImageDisplayHeightMillimeter { get; set; }

        [DataMember]
        public double OverlayImageDisplayWidthMillimeter { get; set; }

        [DataMember]
        public ImageSettingsData OverlayImageSettings { get; set; }

        [DataMember]
        public int Polarization1Position { get; set; }

        [DataMember]
        public int Polarization2Position { get; set; }

        [DataMember]
        public int ReferenceArmOffsetForEnhancedDepth { get; set; }

        [DataMember]
        public int ReferenceArmPosition { get; set; }

        [DataMember]
        public RepeatOverlayImageType RepeatOverlayImageType { get; set; }

        [DataMember]
        public ScanPatternSettingsData ScanPatternSettings { get; set; }

        [DataMember]
        public PatternType PatternType { get; set; }


    }
}

/*
 * Copies image display settings between the core ImageSettings object and a serializable contract:
 * the constructor reads eleven values, and AssignToImageSettings writes eight of them back. The
 * micron values for depth, height and width travel on the wire but are never written back, so the
 * target keeps or derives its own.
 */
using System.Runtime.Serialization;

using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Devices;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class ImageSettingsData
    {
        /// <summary>
        /// A null imageSettings throws NullReferenceException on the first read; there is no
        /// parameterless constructor, so instances come from here or from deserialization.
        /// </summary>
        public ImageSettingsData(ImageSettings imageSettings)
        {
            this.BrightnessColorMode = imageSettings.BrightnessColorMode;
            this.BrightnessMono = imageSettings.BrightnessMono;
            this.ContrastColorMode = imageSettings.ContrastColorMode;
            this.ContrastMono = imageSettings.ContrastMono;
            this.DepthMicrons = imageSettings.DepthMicrons;
            this.DepthMM = imageSettings.DepthMM;
            this.Gamma = imageSettings.Gamma;
            this.HeightMicrons = imageSettings.HeightMicrons;
            this.HeightMM = imageSettings.HeightMM;
            this.WidthMicrons = imageSettings.WidthMicrons;
            this.WidthMM = imageSettings.WidthMM;
        }

        /// <summary>
        /// Writes into an existing object rather than creating one; RepeatScanSettingsData passes a
        /// freshly created ImageSettings here.
        /// </summary>
        public void AssignToImageSettings(ImageSettings imageSettings)
        {
            imageSettings.BrightnessColorMode = this.BrightnessColorMode;
            imageSettings.BrightnessMono = this.BrightnessMono;
            imageSettings.ContrastColorMode = this.ContrastColorMode;
            imageSettings.ContrastMono = this.ContrastMono;
            imageSettings.DepthMM = this.DepthMM;
            imageSettings.Gamma = this.Gamma;
            imageSettings.HeightMM = this.HeightMM;
            imageSettings.WidthMM = this.WidthMM;
        }


        [DataMember]
        public double BrightnessColorMode { get; set; }

        [DataMember]
        public double BrightnessMono { get; set; }
        
        [DataMember]
        public double ContrastColorMode { get; set; }
        
        [DataMember]
        public double ContrastMono { get; set; }

        /// <summary>
        /// Carried in the contract but skipped by AssignToImageSettings, as are HeightMicrons and
        /// WidthMicrons.
        /// </summary>
        [DataMember]
        public int DepthMicrons { get; set; }

        [DataMember]
        public double DepthMM { get; set; }

        [DataMember]
        public double Gamma { get; set; }

        [DataMember]
        public int HeightMicrons { get; set; }

        [DataMember]
        public double HeightMM { get; set; }

        [DataMember]
        public int WidthMicrons { get; set; }

        [DataMember]
        public double WidthMM { get; set; }

    }
}

/*
 * Converts scan results between the core ScanData type and a WCF data contract. The constructor
 * copies values from a ScanData so the serializer can send them. ToScanData rebuilds a ScanData on
 * the receiving side from the frame fields, algorithm version and pixel data. Image settings
 * travel as their own ImageSettingsData contract and are written into the new ScanData's settings
 * object rather than replacing it.
 */
using System;
using System.Runtime.Serialization;
using SYLELIN.OctEngine.Core;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContractAttribute]
    public class ScanDataData
    {
        public ScanDataData(ScanData scanData)
        {
            AlgorithmVersion = scanData.AlgorithmVersion;
            FrameHeight = scanData.FrameHeight;
            FrameWidth = scanData.FrameWidth;
            NumberOfFrames = scanData.NumberOfFrames;
            // The array reference is assigned, not cloned, so this contract and the source
            // ScanData share one pixel buffer until it is serialized.
            PixelData = scanData.PixelData;
            ScanDepth = scanData.ScanDepth;
            ScanHeight = scanData.ScanHeight;
            ScanWidth = scanData.ScanWidth;
            Settings = new ImageSettingsData(scanData.Settings);
        }

        public ScanData ToScanData()
        {
            ScanData result = new ScanData
                              {
                                  AlgorithmVersion = AlgorithmVersion,
                                  FrameHeight = FrameHeight,
                                  FrameWidth = FrameWidth,
                                  NumberOfFrames = NumberOfFrames,
                                  PixelData = PixelData
                              };
            // This fills the Settings object that the freshly built ScanData already holds, so it
            // must run after construction and relies on result.Settings being non-null.
            Settings.AssignToImageSettings(result.Settings);

            return result;
        }

        [DataMemberAttribute]
        public string AlgorithmVersion { get; set; }

        [DataMemberAttribute]
        public int FrameHeight { get; set; }

        [DataMemberAttribute]
        public int FrameWidth { get; set; }

        [DataMemberAttribute]
        public int NumberOfFrames { get; set; }

        [DataMemberAttribute]
        public Byte[] PixelData { get; set; }

        [DataMemberAttribute]
        public int ScanDepth { get; set; }

        [DataMemberAttribute]
        public int ScanHeight { get; set; }

        [DataMemberAttribute]
        public int ScanWidth { get; set; }

        [DataMemberAttribute]
        public ImageSettingsData Settings { get; set; }
    }
}

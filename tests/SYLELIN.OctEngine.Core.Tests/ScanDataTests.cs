/*
 * Checks OctScanData's frame rules and Imaging.RotateFlipImage on tiny hand-made byte images,
 * without an engine. A scan only accepts whole frames of the size set by its first frame. Its
 * B-scan, subsampling and copy results are checked byte for byte.
 */
using System;
using System.Drawing;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Services;
using Xunit;

namespace SYLELIN.OctEngine.Core.Tests
{
    /// <summary>The frame rules of ScanData and the image rotation the fundus data rest on.</summary>
    public class ScanDataTests
    {
        [Fact]
        public void ScanData_AppendsWholeFramesOfOneSize()
        {
            var scan = new OctScanData();
            scan.AppendFrameData(new FrameData(3, 2, 0, new byte[] { 1, 2, 3, 4, 5, 6 }));
            scan.AppendFrameData(new FrameData(3, 2, 1, new byte[] { 7, 8, 9, 10, 11, 12 }));
            Assert.Equal(2, scan.NumberOfFrames);
            // This frame also has 6 bytes, but a 2 by 3 shape differs from the first frame's 3 by
            // 2, so it is rejected.
            Assert.Throws<ArgumentException>(() => scan.AppendFrameData(new FrameData(2, 3, 2, new byte[6])));
            // 7 bytes are not a whole number of 6-byte frames.
            Assert.Throws<ArgumentException>(() => scan.AppendMultiFrameData(new byte[7], 0, 7));
            Assert.Throws<ArgumentOutOfRangeException>(() => scan.GetFrameData(2));
            // The slow B-scan takes column 2 of every frame: 3, 6 from frame 0 and 9, 12 from
            // frame 1, laid out row by row as 3, 9 and 6, 12.
            Assert.Equal(new byte[] { 3, 9, 6, 12 }, scan.GetSlowBScan(2, null).PixelData);
            // The expected result is the top-left 2 by 2 block of frame 1, that is 7, 8 over 10,
            // 11.
            Assert.Equal(new byte[] { 7, 8, 10, 11 }, scan.GetFrameDataSubSampled(1, 2, 2).PixelData);
            var copy = new RasterScanData(scan);
            Assert.Equal(scan.PixelData, copy.PixelData);
        }

        [Fact]
        public void RotateFlipImage_TurnsClockwise()
        {
            var image = new byte[] { 1, 2, 3, 4, 5, 6 };   // 3 wide, 2 high
            // Turning rows 1 2 3 and 4 5 6 clockwise gives three rows of two: 4 1, 5 2, 6 3.
            Assert.Equal(new byte[] { 4, 1, 5, 2, 6, 3 }, Imaging.RotateFlipImage(image, 3, 2, RotateFlipType.Rotate90FlipNone));
            Assert.Equal(new byte[] { 3, 6, 2, 5, 1, 4 }, Imaging.RotateFlipImage(image, 3, 2, RotateFlipType.Rotate270FlipNone));
            // 4 by 2 needs 8 bytes, but the image has 6.
            Assert.Throws<ArgumentException>(() => Imaging.RotateFlipImage(image, 4, 2, RotateFlipType.Rotate90FlipNone));
        }
    }
}

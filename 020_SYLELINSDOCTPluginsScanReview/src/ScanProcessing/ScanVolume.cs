/*
 * Cuts two-dimensional images out of a volume stored frame by frame in one byte array, where pixel
 * (x, y) of frame f sits at (f * frameHeight + y) * frameWidth + x. Through Buffer, the B-scan
 * methods fill a caller's buffer when it is large enough, so the returned FrameData can hold a
 * longer array than its width times height. The frame methods always allocate.
 */
using System;
using SYLELIN.OctEngine.Core;

namespace SYLELIN.SDOCT.ScanProcessing
{
    /// <summary>
    /// Slices of a volume held as one byte array, frame after frame, each frame frameHeight rows of
    /// frameWidth pixels. A buffer passed in is filled and used when it is large enough.
    /// </summary>
    public static class ScanVolume
    {
        /// <summary>Row horizontalSlice of every frame: frameWidth wide, one row per frame.</summary>
        public static FrameData GetFastBScan(int horizontalSlice, byte[] bScan, byte[] pixelData, int numberOfFrames, int frameHeight, int frameWidth)
        {
            if (horizontalSlice < 0 || horizontalSlice >= frameHeight) throw new ArgumentOutOfRangeException("horizontalSlice", horizontalSlice, "No row " + horizontalSlice + ".");
            byte[] pixels = Buffer(bScan, numberOfFrames * frameWidth);
            // Output row f is source frame f's chosen row: with frameHeight 4, frameWidth 3 and
            // horizontalSlice 2, frame 1 copies 3 bytes from offset (1 * 4 + 2) * 3 = 18 to offset
            // 3.
            for (int f = 0; f < numberOfFrames; f++)
                System.Buffer.BlockCopy(pixelData, (f * frameHeight + horizontalSlice) * frameWidth, pixels, f * frameWidth, frameWidth);
            return new FrameData(frameWidth, numberOfFrames, horizontalSlice, pixels);
        }

        /// <summary>Column verticalSlice of every frame: one column per frame, frameHeight deep.</summary>
        public static FrameData GetSlowBScan(int verticalSlice, byte[] bScan, byte[] pixelData, int numberOfFrames, int frameHeight, int frameWidth)
        {
            if (verticalSlice < 0 || verticalSlice >= frameWidth) throw new ArgumentOutOfRangeException("verticalSlice", verticalSlice, "No column " + verticalSlice + ".");
            byte[] pixels = Buffer(bScan, numberOfFrames * frameHeight);
            // The output is numberOfFrames wide, so pixel (verticalSlice, y) of frame f lands at
            // column f of row y; with 5 frames, y 2 and f 3 that is index 2 * 5 + 3 = 13.
            for (int f = 0; f < numberOfFrames; f++)
                for (int y = 0; y < frameHeight; y++)
                    pixels[y * numberOfFrames + f] = pixelData[(f * frameHeight + y) * frameWidth + verticalSlice];
            return new FrameData(numberOfFrames, frameHeight, verticalSlice, pixels);
        }

        public static FrameData GetFrameData(int frame, byte[] pixelData, int frameWidth, int frameHeight)
        {
            int size = frameWidth * frameHeight;
            CheckFrame(frame, pixelData, size);
            var pixels = new byte[size];
            System.Buffer.BlockCopy(pixelData, frame * size, pixels, 0, size);
            return new FrameData(frameWidth, frameHeight, frame, pixels);
        }

        /// <summary>The frame resampled to newWidth x newHeight, taking the nearest pixel.</summary>
        public static FrameData GetFrameDataSubSampled(int frame, byte[] pixelData, int frameWidth, int frameHeight, int newWidth, int newHeight)
        {
            if (newWidth <= 0 || newHeight <= 0) throw new ArgumentOutOfRangeException("newWidth", "The new size must be positive.");
            int offset = frame * frameWidth * frameHeight;
            CheckFrame(frame, pixelData, frameWidth * frameHeight);
            var pixels = new byte[newWidth * newHeight];
            // Each target pixel takes source row y * frameHeight / newHeight and column x *
            // frameWidth / newWidth, computed in long so the products cannot overflow int; halving
            // 512 columns to 256 maps x 10 to column 20.
            for (int y = 0; y < newHeight; y++)
                for (int x = 0; x < newWidth; x++)
                    pixels[y * newWidth + x] = pixelData[offset + (int)((long)y * frameHeight / newHeight) * frameWidth + (int)((long)x * frameWidth / newWidth)];
            return new FrameData(newWidth, newHeight, frame, pixels);
        }

        private static byte[] Buffer(byte[] buffer, int size)
        {
            return buffer != null && buffer.Length >= size ? buffer : new byte[size];
        }

        private static void CheckFrame(int frame, byte[] pixelData, int size)
        {
            // The long multiply keeps a large frame index from overflowing; with size 100 and 250
            // bytes, frame 2 needs 300 bytes and throws, reporting 2 frames.
            if (size <= 0 || frame < 0 || (long)(frame + 1) * size > pixelData.Length)
                throw new ArgumentOutOfRangeException("frame", frame, "The volume holds " + (size > 0 ? pixelData.Length / size : 0) + " frames.");
        }
    }
}

/*
 * Holds two stateless static helpers. One finds the folder of the assembly that contains this
 * code. The other rotates and mirrors an 8-bit row-major image by mapping each source pixel to its
 * destination index.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace SYLELIN.OctEngine.Core.Services
{
    public static class FileUtilities
    {
        /// <summary>The folder of the engine assembly.</summary>
        public static string GetExecutingFolder()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }

    public static class Imaging
    {
        /// <summary>
        /// Rotates/flips an 8-bit image of width x height pixels (row major). For the 90 and 270 degree turns the
        /// result is height pixels wide and width pixels high.
        /// </summary>
        public static byte[] RotateFlipImage(byte[] image, int width, int height, RotateFlipType rotateFlipType)
        {
            // A null image returns null rather than an error. A longer array is accepted, and only
            // its first width x height bytes are read.
            if (image == null) return null;
            if (image.Length < width * height) throw new ArgumentException("Image is smaller than " + width + " x " + height + ".");
            int turns; bool flipX;
            switch (rotateFlipType)
            {
                case RotateFlipType.RotateNoneFlipNone: turns = 0; flipX = false; break;
                case RotateFlipType.Rotate90FlipNone: turns = 1; flipX = false; break;
                case RotateFlipType.Rotate180FlipNone: turns = 2; flipX = false; break;
                case RotateFlipType.Rotate270FlipNone: turns = 3; flipX = false; break;
                case RotateFlipType.RotateNoneFlipX: turns = 0; flipX = true; break;
                case RotateFlipType.Rotate90FlipX: turns = 1; flipX = true; break;
                case RotateFlipType.Rotate180FlipX: turns = 2; flipX = true; break;
                // This branch covers Rotate270FlipX and any value not listed above.
                default: turns = 3; flipX = true; break;
            }
            // Odd turn counts swap the sides, but the buffer size is the same either way.
            int newWidth = turns % 2 == 0 ? width : height, newHeight = turns % 2 == 0 ? height : width;
            var result = new byte[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int nx, ny;
                    switch (turns)
                    {
                        // For a 3 x 2 image, source (0,0) goes to (1,0) of the 2-wide result, so
                        // the top-left pixel ends at the top right.
                        case 1: nx = height - 1 - y; ny = x; break;           // clockwise
                        case 2: nx = width - 1 - x; ny = height - 1 - y; break;
                        case 3: nx = y; ny = width - 1 - x; break;
                        default: nx = x; ny = y; break;
                    }
                    // The mirror is applied after the turn, across the result's width.
                    if (flipX) nx = newWidth - 1 - nx;
                    result[ny * newWidth + nx] = image[y * width + x];
                }
            return result;
        }
    }
}

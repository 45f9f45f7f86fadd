using System;
using System.Collections.Generic;

namespace Sylelin.Oct.Analysis.Interface
{
    /// <summary>
    /// A cube of B-scans laid out frame after frame; each frame is AScanLength rows of BScanWidth
    /// pixels (row = depth).
    /// </summary>
    public class OctImageSequence
    {
        public OctImageSequence(byte[] data, int bScanWidth, int aScanLength, int frameCount, int bytesPerPixel)
        {
            if (data == null) throw new ArgumentNullException("data");
            if ((long)bScanWidth * aScanLength * frameCount * bytesPerPixel != data.Length)
                throw new ArgumentException("The data do not hold " + frameCount + " frames of " + bScanWidth + " x " + aScanLength + ".");
            Data = data;
            BScanWidth = bScanWidth;
            AScanLength = aScanLength;
            FrameCount = frameCount;
        }

        public byte[] Data { get; private set; }
        public int BScanWidth { get; private set; }
        public int AScanLength { get; private set; }
        public int FrameCount { get; private set; }

        /// <summary>The pixel at depth row y of A-scan x in frame f.</summary>
        public byte this[int f, int x, int y]
        {
            get { return Data[(f * AScanLength + y) * BScanWidth + x]; }
        }
    }

    /// <summary>A layer surface: one depth row per A-scan, frame after frame.</summary>
    public class OctLayer
    {
        public OctLayer(short[] data, int width, int frameCount)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (data.Length != width * frameCount) throw new ArgumentException("The layer does not hold " + width + " x " + frameCount + " entries.");
            Data = data;
            Width = width;
            FrameCount = frameCount;
        }

        public short[] Data { get; private set; }
        public int Width { get; private set; }
        public int FrameCount { get; private set; }
    }

    /// <summary>A 2-D 8-bit image, row after row.</summary>
    public class OctImage
    {
        public OctImage(byte[] data, int width, int height)
        {
            Data = data;
            Width = width;
            Height = height;
        }

        public byte[] Data { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    public enum OctVersionIdentifiers
    {
        Angio2DSegmentationTags,
    }

    /// <summary>The results of an angio analysis: the segmented layers and the versions of the algorithms used.</summary>
    public class OctAngioAnalysis
    {
        public OctAngioAnalysis()
        {
            SoftwareVersions = new Dictionary<OctVersionIdentifiers, string>();
        }

        public OctLayer IlmLayer { get; set; }
        public OctLayer IplLayer { get; set; }
        public OctLayer OplLayer { get; set; }
        public OctLayer RpeLayer { get; set; }
        public OctLayer RpeFitLayer { get; set; }
        public Dictionary<OctVersionIdentifiers, string> SoftwareVersions { get; private set; }
    }

    /// <summary>
    /// A step of analysis run by OctAnalysisEngine: it reads its inputs from the data and adds its
    /// outputs to them.
    /// </summary>
    public interface IOctWorkflow
    {
        void Run(IDictionary<string, object> data);
    }
}

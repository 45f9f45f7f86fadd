// Stand-in for the OCT analysis library's angio workflows (Sylelin.Oct.Analysis.Workflow.Angio): the retinal
// layer segmentation and the en-face angio slab. The segmentation here is plain thresholding, no clinical
// algorithm: in each A-scan the retina is the band at or above half way between the A-scan's darkest and
// brightest value; ILM is its top and RPE its bottom; IPL and OPL are put at 30 % and 60 % of the way from ILM to
// RPE; the RPE fit is the RPE averaged over 9 neighbouring A-scans.
using System;
using System.Collections.Generic;
using Sylelin.Oct.Analysis.Interface;

namespace Sylelin.Oct.Analysis.Workflow.Angio
{
    /// <summary>Inputs "Exam" (OctExam) and "Analysis" (OctAngioAnalysis, which gets the layers and the algorithm version).</summary>
    public class AngioSegmentationWorkflow : IOctWorkflow
    {
        public const string Version = "1.0";

        public void Run(IDictionary<string, object> data)
        {
            var exam = (OctExam)data["Exam"];
            var analysis = (OctAngioAnalysis)data["Analysis"];
            OctImageSequence cube = exam.Cube;
            int w = cube.BScanWidth, frames = cube.FrameCount, n = w * frames;
            short[] ilm = new short[n], rpe = new short[n], ipl = new short[n], opl = new short[n], fit = new short[n];
            for (int f = 0; f < frames; f++)
                for (int x = 0; x < w; x++)
                {
                    int min = 255, max = 0;
                    for (int y = 0; y < cube.AScanLength; y++) { min = Math.Min(min, cube[f, x, y]); max = Math.Max(max, cube[f, x, y]); }
                    if (max - min < 16) throw new InvalidOperationException("No retina found in A-scan " + x + " of frame " + f + ".");
                    int threshold = (min + max + 1) / 2, top = -1, bottom = -1;
                    for (int y = 0; y < cube.AScanLength; y++)
                        if (cube[f, x, y] >= threshold) { if (top < 0) top = y; bottom = y; }
                    int i = f * w + x;
                    ilm[i] = (short)top;
                    rpe[i] = (short)bottom;
                    ipl[i] = (short)(top + (bottom - top) * 3 / 10);
                    opl[i] = (short)(top + (bottom - top) * 6 / 10);
                }
            for (int f = 0; f < frames; f++)
                for (int x = 0; x < w; x++)
                {
                    int sum = 0, count = 0;
                    for (int k = Math.Max(0, x - 4); k <= Math.Min(w - 1, x + 4); k++) { sum += rpe[f * w + k]; count++; }
                    fit[f * w + x] = (short)Math.Round(sum / (double)count);
                }
            analysis.IlmLayer = new OctLayer(ilm, w, frames);
            analysis.RpeLayer = new OctLayer(rpe, w, frames);
            analysis.IplLayer = new OctLayer(ipl, w, frames);
            analysis.OplLayer = new OctLayer(opl, w, frames);
            analysis.RpeFitLayer = new OctLayer(fit, w, frames);
            analysis.SoftwareVersions[OctVersionIdentifiers.Angio2DSegmentationTags] = Version;
        }
    }

    /// <summary>
    /// Inputs "Cube" (the flow OctImageSequence), "Layer1"/"Layer2" (OctLayer) and "Offset1"/"Offset2" (rows);
    /// output "Slab": an OctImage, BScanWidth by FrameCount, each pixel the mean flow of its A-scan from
    /// Layer1 + Offset1 to Layer2 + Offset2 (both rows included, clamped to the A-scan).
    /// </summary>
    public class CalculateAngioSlab : IOctWorkflow
    {
        public void Run(IDictionary<string, object> data)
        {
            var cube = (OctImageSequence)data["Cube"];
            short[] top = ((OctLayer)data["Layer1"]).Data, bottom = ((OctLayer)data["Layer2"]).Data;
            int offset1 = (int)data["Offset1"], offset2 = (int)data["Offset2"], w = cube.BScanWidth, last = cube.AScanLength - 1;
            var slab = new byte[w * cube.FrameCount];
            for (int f = 0; f < cube.FrameCount; f++)
                for (int x = 0; x < w; x++)
                {
                    int i = f * w + x;
                    int y1 = Math.Max(0, Math.Min(last, top[i] + offset1)), y2 = Math.Max(0, Math.Min(last, bottom[i] + offset2));
                    if (y2 < y1) { int t = y1; y1 = y2; y2 = t; }
                    int sum = 0;
                    for (int y = y1; y <= y2; y++) sum += cube[f, x, y];
                    slab[i] = (byte)(sum / (y2 - y1 + 1));
                }
            data["Slab"] = new OctImage(slab, w, cube.FrameCount);
        }
    }
}

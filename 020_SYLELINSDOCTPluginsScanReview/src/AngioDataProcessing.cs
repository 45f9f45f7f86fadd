/*
 * Turns an OCT intensity cube and a matching flow cube into retinal layer boundaries and an
 * angiography slab image. ProcessAngioData wraps the intensity data in an exam and runs the angio
 * segmentation workflow on it. It then asks the analysis engine for a slab of the flow cube lying
 * between the ILM and RPE boundaries, or between depth 0 and the last sample of each A-scan when
 * segmentation fails. Layer arrays hold one value per A-scan, width times frames; their frame
 * order is flipped on the way out and flipped back before the slab calculation.
 */
using Sylelin.Oct.Analysis.Core;
using Sylelin.Oct.Analysis.Interface;
using Sylelin.Oct.Analysis.Workflow.Angio;
using SYLELIN.Utility.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLELIN.SDOCT.Plugins.ScanReview
{
    class AngioDataProcessing
    {
        /// <summary>
        /// Exceptions from segmentation are logged and turned into a failed result, but exceptions
        /// from the slab calculation reach the caller. The slab fields are filled in both outcomes.
        /// </summary>
        public AngioProcessingResults ProcessAngioData(
            byte[] intensityCube, byte[] flowCube,
            int bScanWidth, int aScanLength, int numberOfFrames,
            int physicalWidthUm, int physicalHeightUm, int physicalDepthUm, 
            bool isOd)
        {
            var exam = PrepareExamData(intensityCube, bScanWidth, aScanLength, numberOfFrames,
            physicalWidthUm, physicalHeightUm, physicalDepthUm, isOd);
            var analysis = CalculateSegmentationResults(exam);

            OctImage angioSlab;
            // ProcessingSuccess is also false when the version tag is missing or empty, even
            // though the layers were then already filled; those layers are not used here, and the
            // full-depth bounds are taken instead.
            if (analysis.ProcessingSuccess)
                angioSlab = GetAngioSlab(flowCube, bScanWidth, aScanLength, numberOfFrames, physicalDepthUm, analysis.IlmLayer, analysis.RpeLayer);
            else
            {
                // Fallback bounds: each A-scan spans rows 0 to aScanLength - 1, e.g. 0 to 1023 for
                // aScanLength 1024. Because every frame holds the same values, the frame reversal
                // in GetAngioSlab leaves them unchanged.
                angioSlab = GetAngioSlab(flowCube, bScanWidth, aScanLength, numberOfFrames, physicalDepthUm,
                    (Enumerable.Repeat((short)0, bScanWidth * numberOfFrames)).ToArray(),
                    (Enumerable.Repeat((short)(aScanLength - 1), bScanWidth * numberOfFrames)).ToArray());
            }

            analysis.AngioSlab = angioSlab.Data;
            analysis.AngioSlabHeight = angioSlab.Height;
            analysis.AngioSlabWidth = angioSlab.Width;
            return analysis;
        }

        OctExam PrepareExamData(byte[] intensityCube, int bScanWidth, int aScanLength, int numberOfFrames,
            int physicalWidthUm, int physicalHeightUm, int physicalDepthUm, bool isOd)
        {
            var exam = new OctExam
            {
                CreatorVersionType = OctDeviceType.CirrusHD_OCT,
                Patient = new Patient(),
                Cube = new OctImageSequence(intensityCube, bScanWidth, aScanLength, numberOfFrames, 1),
                ScanDepth = physicalDepthUm,
                ScanHeight = physicalHeightUm,
                ScanWidth = physicalWidthUm,
                Laterality = isOd ? LateralityType.OD : LateralityType.OS,
                AcquisitionDate = DateTime.Now
            };
            return exam;
        }

        AngioProcessingResults CalculateSegmentationResults(OctExam exam)
        {
            var analysis = new OctAngioAnalysis();
            var engine = new OctAnalysisEngine();
            var result = new AngioProcessingResults();

            try
            {
                engine.Execute(new AngioSegmentationWorkflow(),
                    new Dictionary<string, object>
                    {
                        {"Exam", exam},
                        {"Analysis", analysis},
                    });

                result.ProcessingSuccess = true;
                result.IlmLayer = ReverseLayer(analysis.IlmLayer.Data, exam.Cube.BScanWidth, exam.Cube.FrameCount);
                result.IplLayer = ReverseLayer(analysis.IplLayer.Data, exam.Cube.BScanWidth, exam.Cube.FrameCount);
                result.OplLayer = ReverseLayer(analysis.OplLayer.Data, exam.Cube.BScanWidth, exam.Cube.FrameCount);
                result.RpeLayer = ReverseLayer(analysis.RpeLayer.Data, exam.Cube.BScanWidth, exam.Cube.FrameCount);
                result.RpeFitLayer = ReverseLayer(analysis.RpeFitLayer.Data, exam.Cube.BScanWidth, exam.Cube.FrameCount);

                string algorithmVersion;

                // get and store the segementation algorithm version
                if (analysis.SoftwareVersions.TryGetValue(OctVersionIdentifiers.Angio2DSegmentationTags, out algorithmVersion))
                {
                    if (!string.IsNullOrEmpty(algorithmVersion))
                    {
                        // The stored version is the integer before the first dot, e.g. "3.1.0"
                        // gives 3; a non-numeric part makes Convert throw FormatException, which
                        // the catch below turns into a failed result.
                        string[] versionStrArr = algorithmVersion.Split('.');
                        result.AlgorithmVersion = Convert.ToUInt32(versionStrArr[0]);
                    }
                    else
                        result.ProcessingSuccess = false;
                    return result;
                }
                result.ProcessingSuccess = false;
                return result;
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
                result.ProcessingSuccess = false;
                return result;
            }
        }

        /// <summary>
        /// Reverses the order of B-scans in a layer and keeps the A-scan order inside each B-scan.
        /// BlockCopy counts bytes, hence the factor 2 for short. With 3 A-scans and 2 B-scans, [a0
        /// a1 a2 b0 b1 b2] becomes [b0 b1 b2 a0 a1 a2]. Applying it twice restores the input.
        /// </summary>
        private short[] ReverseLayer(short[] layer, int numAScansPerBScan, int numBScans)
        {
            short[] newLayer = new short[numAScansPerBScan * numBScans];

            for (int i = 0; i < numBScans; i++)
            {
                Buffer.BlockCopy(layer, i * numAScansPerBScan * 2, newLayer, ((numBScans - 1) - i) * numAScansPerBScan * 2, numAScansPerBScan * 2);
            }

            return newLayer;
        }

        /// <summary>
        /// Both offsets are zero and the software version map is empty. The engine output must hold
        /// an OctImage under "Slab", or the cast throws.
        /// </summary>
        private OctImage GetAngioSlab(byte[] flowCube, int bScanWidth, int aScanLength, int numberOfFrames, 
            int scanDepthUm, short[] topLayer, short[] bottomLayer)
        {
            var angioSlabInputData = new Dictionary<string, object>();
            angioSlabInputData["SoftwareVersions"] = new Dictionary<OctVersionIdentifiers, string>();
            angioSlabInputData["Device"] = OctDeviceType.CirrusHD_OCT;
            angioSlabInputData["Patient"] = new Patient();
            angioSlabInputData["Cube"] = new OctImageSequence(flowCube, bScanWidth, aScanLength, numberOfFrames, 1);
            angioSlabInputData["ScanDepth"] = scanDepthUm;
            angioSlabInputData["Layer1"] = new OctLayer(ReverseLayer(topLayer, bScanWidth, numberOfFrames), bScanWidth, numberOfFrames);
            angioSlabInputData["Layer2"] = new OctLayer(ReverseLayer(bottomLayer, bScanWidth, numberOfFrames), bScanWidth, numberOfFrames);
            angioSlabInputData["Offset1"] = 0;
            angioSlabInputData["Offset2"] = 0;

            var engine = new OctAnalysisEngine();
            var outputData = engine.Execute(new CalculateAngioSlab(), angioSlabInputData);
            return (OctImage)outputData["Slab"];
        }
    }
}

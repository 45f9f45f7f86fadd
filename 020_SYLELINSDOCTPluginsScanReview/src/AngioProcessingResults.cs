/*
 * Holds what AngioDataProcessing produces: five layer-boundary arrays with one short per A-scan,
 * the flow slab pixels with their size, a success flag and the segmentation algorithm's major
 * version.
 */
using System;

namespace SYLELIN.SDOCT.Plugins.ScanReview
{
    class AngioProcessingResults
    {
        public short[] IlmLayer { get; set; }
        public short[] IplLayer { get; set; }
        public short[] OplLayer { get; set; }
        public short[] RpeLayer { get; set; }
        public short[] RpeFitLayer { get; set; }
        public byte[] AngioSlab { get; set; }
        public int AngioSlabWidth { get; set; }
        public int AngioSlabHeight { get; set; }
        public Boolean ProcessingSuccess { get; set; }
        public UInt32 AlgorithmVersion { get; set; }
    }
}

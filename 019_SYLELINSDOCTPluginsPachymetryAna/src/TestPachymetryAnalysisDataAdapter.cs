/*
 * Builds pachymetry data for one eye from a fixed image file and shares it as both eyes.
 * CreateEyes makes one eye, initializes it as primary and assigns it to both _OD and _OS.
 * InitializePluginData loads the image, fills the static OD map through the segmenter, copies that
 * map into the static OS map when none exists, then sets B-scan data.
 */
using System;
using SYLELIN.SDOCT.DataManagement.Model;
using SYLELIN.SDOCT.Analysis.Data;

namespace SYLELIN.SDOCT.Plugins.PachymetryAnalysis
{
    public class TestPachymetryAnalysisDataAdapter : PachymetryAnalysisDataAdapter
    {
        /// <summary>
        /// Constructor for the adapter.
        /// </summary>
        private TestPachymetryAnalysisDataAdapter()
            : base()
        {
        }

        /// <summary>
        /// This function which should create an OdAdapter and OsAdapter with an ImageData file.
        /// </summary>
        public override void CreateEyes()
        {   
            _OD = new TestPachymetryAnalysisDataAdapterEye();
            _OD.InitializePluginData(true);
            // Both fields point to one instance, so disposing or changing one eye also affects the
            // other.
            _OS = _OD;
        }

    }

    internal class TestPachymetryAnalysisDataAdapterEye :PachymetryAnalysisDataAdapterEye
    {
        public TestPachymetryAnalysisDataAdapterEye()
        {

        }

        /// <summary>
        /// Gets or sets a Boolean value that indicates whether or not this is the original Pachymetry analysis
        /// </summary>
        /// <remarks>If this value is set to false, the plugin should generate a new analysis</remarks>
        public override bool OriginalAnalysis
        {
            get;
            set;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // _imageData is nulled after disposal, so a second Dispose(true) call skips it.
                if (_imageData != null)
                {
                    _imageData.Dispose();
                }
                _imageData = null;
            }
        }

        #region Mehtods

        /// <summary>
        /// This method retrieves an image file and calculates the Pachymetry
        /// </summary>      
        public override void InitializePluginData(bool primaryEye)
        {
            //LOAD IMAGE DATA
            int nAlinesPerMScan = 24;
            // The path is relative, so it resolves against the process's working directory.
            string imageFilename = @"..\AnteriorAlgorithmTest\InputData\Pachymetry\8mm x 2mm depth_left eye_HB\Sample_B\CustomData_Cube.bin";
            _imageData = new ImageData(imageFilename, 1024, 512, nAlinesPerMScan, 8000, 8000, 2000, null, 20, 15);
         
            // The static OD map is passed by ref, so the segmenter can fill or replace it.
            _imageData.AnteriorAnalysisSegmenter.PerformAnteriorPachymentryAnalysis(Radiuses, ref PachymetryAnalysisDataAdapterEye._ODPachymetryMapData);

            // The OS map is created only when it is null, so a map already present is kept as it
            // is.
            if (PachymetryAnalysisDataAdapterEye._OSPachymetryMapData == null)
            {
                PachymetryAnalysisDataAdapterEye._OSPachymetryMapData = new float[PachymetryAnalysisDataAdapterEye._ODPachymetryMapData.Length];
                // The OS map is a separate array copied element by element, so later edits to the
                // OD array do not reach it.
                Array.Copy(PachymetryAnalysisDataAdapterEye._ODPachymetryMapData, PachymetryAnalysisDataAdapterEye._OSPachymetryMapData, PachymetryAnalysisDataAdapterEye._ODPachymetryMapData.Length);
            }

            // Runs only after both maps are set.
            SetBScanData();
        }


        #endregion

    }
}

/*
 * Bundles the data a scan review needs: the current acquisition, a repeat acquisition, the raw
 * acquisition data, and a scan definition built once from the current scan. Everything is
 * read-only after construction. The correction vectors are read through from the acquisition
 * data's OCT data on every access.
 */
using SYLELIN.SYLELINGraphics.GraphicsLib;
using SYLELIN.SDOCT.Common.InfoModel;
using SYLELIN.SDOCT.Acquisition.InfoModel;
// using SYLELIN.SDOCT.SdoctSystemParameter; -- no such namespace in the product's code; nothing here uses it
using SYLELIN.SDOCT.Acquisition.SDOCTAcquisition;
using SYLELIN.OctEngine.Core;
using SYLELIN.SDOCT.CDMLight;
// The acquisition's scan definition, not the engine's SYLELIN.OctEngine.Core.ScanDefinition.
using ScanDefinition = SYLELIN.SDOCT.Acquisition.SDOCTAcquisition.ScanDefinition;

namespace SYLELIN.SDOCT.Plugins.ScanReview
{   
    public class ScanReviewInfo
    {
        private AcquisitionModel _currentScan;
        private AcquisitionModel _repeatScan;
        private IScanDefinition _currentScanDef;
        private AcquisitionData _acquisitionData;

        public ScanReviewInfo(AcquisitionModel currentScan, AcquisitionModel repeatScan, AcquisitionData acquisitionData)
        {
            _currentScan = currentScan;
            // The current scan must be non-null, since its Frodoscan is read here to build the
            // scan definition; the other arguments are stored unchecked.
            _currentScanDef = new ScanDefinition(_currentScan.Frodoscan);
            _repeatScan = repeatScan;
            _acquisitionData = acquisitionData;
        }

        public AcquisitionModel CurrentScan
        {
            get { return _currentScan; }
        }
        
        public IScanDefinition CurrentScanDef
        {
            get { return _currentScanDef; }
        }

        public AcquisitionModel RepeatScan
        {
            get { return _repeatScan; }
        }

        public AcquisitionData AcquisitionData
        {
            get { return _acquisitionData; }
        }

        public int[] CorrectionVector
        {
            get 
            {
                // Throws NullReferenceException if the acquisition data or its OctData is null.
                return _acquisitionData.OctData.CorrectionVector;
            }
        }
        public int[] CorrectionVector2
        {
            get
            {
                return _acquisitionData.OctData.CorrectionVector2;
            }
        }
    }
}

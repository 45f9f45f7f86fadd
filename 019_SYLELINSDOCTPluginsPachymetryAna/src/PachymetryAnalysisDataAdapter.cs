using System;

namespace SYLELIN.SDOCT.Plugins.PachymetryAnalysis
{
    /// <summary>
    /// Gives the pachymetry plug-in its data: the host makes an adapter, calls CreateEyes, reads
    /// OD and OS, and disposes it.
    /// </summary>
    public abstract class PachymetryAnalysisDataAdapter : IDisposable
    {
        protected PachymetryAnalysisDataAdapterEye _OD;
        protected PachymetryAnalysisDataAdapterEye _OS;

        protected PachymetryAnalysisDataAdapter()
        {
        }

        public PachymetryAnalysisDataAdapterEye OD
        {
            get { return _OD; }
        }

        public PachymetryAnalysisDataAdapterEye OS
        {
            get { return _OS; }
        }

        /// <summary>Makes the eyes' adapters and initialises their data.</summary>
        public virtual void CreateEyes()
        {
        }

        public void Dispose()
        {
            if (_OD != null) _OD.Dispose();
            if (_OS != null && _OS != _OD) _OS.Dispose();
            _OD = _OS = null;
        }
    }

    /// <summary>One eye's data for the pachymetry plug-in: its B-scans and the thickness map.</summary>
    public abstract class PachymetryAnalysisDataAdapterEye : IDisposable
    {
        private static readonly float[] DefaultRadiuses = { 0f, 1f, 2f, 3f };

        protected SYLELIN.SDOCT.DataManagement.Model.ImageData _imageData;

        /// <summary>The thickness maps (see AnteriorAnalysisSegmenter for the layout), shared by all adapters.</summary>
        protected static float[] _ODPachymetryMapData;
        protected static float[] _OSPachymetryMapData;

        public static float[] ODPachymetryMapData
        {
            get { return _ODPachymetryMapData; }
        }

        public static float[] OSPachymetryMapData
        {
            get { return _OSPachymetryMapData; }
        }

        /// <summary>The radii in mm at which the map gives the thickness.</summary>
        public float[] Radiuses
        {
            get { return DefaultRadiuses; }
        }

        public virtual bool OriginalAnalysis { get; set; }

        /// <summary>The B-scans of the analysed image data, set by SetBScanData.</summary>
        public byte[][] BScans { get; private set; }

        /// <summary>Loads the eye's data and computes its analysis; primaryEye is the eye shown first.</summary>
        public virtual void InitializePluginData(bool primaryEye)
        {
        }

        protected void SetBScanData()
        {
            var bScans = new byte[_imageData.BScanCount][];
            for (int i = 0; i < bScans.Length; i++) bScans[i] = _imageData.GetBScan(i);
            BScans = bScans;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using SYLELIN.SDOCT.Acquisition.InfoModel;
using SYLELIN.SDOCT.Acquisition.OCTAcquisition;
using SYLELIN.SDOCT.CDMLight;
using SYLELIN.SDOCT.ProtocolManagement;

namespace SYLELIN.SDOCT.DataManagement.Model.ZDB
{
    /// <summary>
    /// The acquisition side's data: the database, the acquisition saved last and the current scan
    /// protocol.
    /// </summary>
    public static class Data
    {
        private static readonly object _sync = new object();
        private static Db _db;

        static Data()
        {
            CurrentFrodoProtocol = CreateDefaultProtocol();
        }

        /// <summary>The database; unless the host sets another, the one in the user's local application data.</summary>
        public static Db Db
        {
            get
            {
                lock (_sync)
                {
                    if (_db == null)
                        _db = new Db(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SYLELIN", "ZDB"));
                    return _db;
                }
            }
            set { lock (_sync) _db = value; }
        }

        /// <summary>The acquisition record that Save wrote last.</summary>
        public static Acquisition CurrentAcquisition { get; private set; }

        public static FrodoProtocol CurrentFrodoProtocol { get; set; }

        /// <summary>Saves the model as a new acquisition record, which becomes CurrentAcquisition.</summary>
        public static void Save(AcquisitionModel acquisitionModel)
        {
            if (acquisitionModel == null) throw new ArgumentNullException("acquisitionModel");
            var acquisition = new Acquisition();
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, acquisitionModel);
                acquisition.ModelData = stream.ToArray();
            }
            Db.Save(acquisition);
            CurrentAcquisition = acquisition;
        }

        /// <summary>Adds a set of angio layer outlines to a saved acquisition.</summary>
        public static void SaveAngioSegmentations(Acquisition acquisition, bool original, short[] ilm, short[] rpe, short[] rpeFit, short[] ipl, short[] opl, uint dllMajorVersion)
        {
            if (acquisition == null) throw new ArgumentNullException("acquisition");
            acquisition.AngioSegmentations.Add(new AngioSegmentation
            {
                Original = original, Ilm = ilm, Rpe = rpe, RpeFit = rpeFit, Ipl = ipl, Opl = opl, AlgorithmMajorVersion = dllMajorVersion,
            });
            Db.Save(acquisition);
        }

        public static AcquisitionModel GetAcquisitionModel(Acquisition acquisition)
        {
            if (acquisition == null) throw new ArgumentNullException("acquisition");
            using (var stream = new MemoryStream(acquisition.ModelData))
            {
                return (AcquisitionModel)new BinaryFormatter().Deserialize(stream);
            }
        }

        /// <summary>
        /// The protocol used until the host sets another: for both eyes, one 6 mm scan per pattern type,
        /// the ScanID the interop maps that pattern to.
        /// </summary>
        private static FrodoProtocol CreateDefaultProtocol()
        {
            var od = new List<FrodoScanType>();
            var os = new List<FrodoScanType>();
            foreach (ScanID id in Enum.GetValues(typeof(ScanID)))
            {
                var pattern = OCTEngineInterop.TransformToPatternType(id);
                if (id == ScanID.None || OCTEngineInterop.TransformToScanID(pattern) != id) continue;
                var protocol = new AcquisitionProtocol(pattern, 6f, 6f, id == ScanID.Raster5Line ? 5 : 1, 0.25f, 0f);
                od.Add(new FrodoScanType(id.ToString(), protocol));
                os.Add(new FrodoScanType(id.ToString(), protocol));
            }
            return new FrodoProtocol("Default", od, os);
        }
    }
}

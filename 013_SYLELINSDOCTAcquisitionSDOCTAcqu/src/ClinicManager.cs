/*
 * Static entry point that ties acquisition to storage and exam bookkeeping. A save goes through
 * Data, wakes the background processor, then adds to a use count kept per eye and per pattern in
 * the current protocol's exam status; an overload also stores angio layer segmentations for the
 * record just saved. Loads turn stored record ids back into acquisition models or reference-scan
 * wrappers. It also builds a subject's refraction from the patient's eye records and keeps one
 * reference scan per eye for the current session. The static constructor reads
 * Data.CurrentFrodoProtocol, so that protocol must be set before the class is first touched.
 */
using SYLELIN.Core.DataAccess;
using SYLELIN.OctEngine.Core;
using SYLELIN.SDOCT.Acquisition.InfoModel;
using SYLELIN.SDOCT.Acquisition.OCTAcquisition;
// using SYLELIN.SDOCT.Acquisition.SystemComponents; -- no such namespace in the product's code; nothing here uses it
using SYLELIN.SDOCT.BackgroundProcessing;
using SYLELIN.SDOCT.CDMLight;
using SYLELIN.SDOCT.CorecoBridge;
using SYLELIN.SDOCT.DataManagement.Model.ZDB;
// using SYLELIN.SDOCT.Licensing; -- no such namespace in the product's code; nothing here uses it
using SYLELIN.SDOCT.ProtocolManagement;
using System.Collections.Generic;
using SystemInfoModel = SYLELIN.SDOCT.Acquisition.InfoModel;
using EyeSite = SYLELIN.SDOCT.Common.InfoModel.EyeSite;

namespace SYLELIN.SDOCT.Acquisition.SDOCTAcquisition
{
    public static class ClinicManager
    {
        static ClinicManager()
        {
            _examStatus = new ExamStatus();
            // Built once from the protocol current at first use; later changes to
            // Data.CurrentFrodoProtocol do not rebuild it.
            _scanProtocol = CreateScanProtocol();
        }

        /// <summary>
        /// API called by TwinSourceManager while saving VIVID result
        /// </summary>
        /// <param name="acquisitionModel">Result of VIVID scan</param>
        /// <returns>Saved result ID</returns>
        public static AcquisitionID SaveAcquisition(AcquisitionModel acquisitionModel)
        {
            // The save must come first: the returned ID is read from Data.CurrentAcquisition
            // afterwards, and the background job is signalled only once the data is stored.
            Data.Save(acquisitionModel);

            // need to call SignalWorkItem here to run the background job for jobQueue after saving FrodoScan
            BackgroundProcessor.Instance.SignalWorkItem();

            // Uses RecordId.Value, so the current acquisition is expected to have a record id once
            // the save returns.
            AcquisitionID scanID = new AcquisitionID(Data.CurrentAcquisition.RecordId.Value);

            EyeSite eyesite = ScanPatternInterop.EyeSiteTransform(acquisitionModel.Eye);
            // The pattern is turned into a ScanID here and back into a PatternType inside the
            // lookup, which compares against the protocol's own pattern types.
            SystemInfoModel.ScanID currentScanID = OCTEngineInterop.TransformToScanID(acquisitionModel.Frodoscan.Parameters.AcquisitionProtocol.PatternType);
            FrodoScanTypeStatus scan = GetFrodoScanTypeStatus(currentScanID, eyesite);
            // The use count is kept per eye and per pattern type, so one save adds one to at most
            // one entry of that eye's list; a scan of an unknown eye or pattern is saved uncounted.
            if (scan != null) scan.UseCount += 1;

            return scanID;
        }

        /// <summary>
        /// API called by TwinSourceManager while saving VIVID result
        /// </summary>
        /// <param name="acquisitionModel">Result of VIVID scan</param>
        /// <returns>Saved result ID</returns>
        public static AcquisitionID SaveAcquisitionWithLayers(AcquisitionModel acquisitionModel, bool original, short[] ilm, short[] rpe, short[] rpeFit, short[] ipl, short[] opl, uint dllMajorVersion)
        {
            // The layers are written against Data.CurrentAcquisition, which is the record just
            // saved, so no other save may happen between these two calls.
            AcquisitionID scanID = SaveAcquisition(acquisitionModel);
            Data.SaveAngioSegmentations(Data.CurrentAcquisition, original, ilm, rpe, rpeFit, ipl, opl, dllMajorVersion);
            return scanID;
        }

        public static ScanProtocol ScanProtocol
        {
            get { return _scanProtocol; }
        }

        public static ExamStatus ExamStatus
        {
            get { return _examStatus; }
        }

        /// <summary>
        /// Looks the stored acquisition up by record id in Data.Db and rebuilds the full model from
        /// it.
        /// </summary>
        public static AcquisitionModel LoadRepeatScan(AcquisitionID id)
        {
            AcquisitionModel acquisitionModel = null;

            RecordId recordID = new RecordId(id.RecordID);
            SYLELIN.SDOCT.DataManagement.Model.ZDB.Acquisition acquisition = Data.Db.Acquisitions[recordID];

            acquisitionModel = Data.GetAcquisitionModel(acquisition);
            return acquisitionModel;
        }

        public static ReferenceScanInfo LoadReferenceScan(AcquisitionID id)
        {
            ReferenceScanInfo referenceScan = null;

            // The reference scan wraps the whole model loaded by LoadRepeatScan.
            referenceScan = new ReferenceScanInfo(LoadRepeatScan(id));
            
            return referenceScan;
        }

        /// <summary>
        /// Returns null when the eye is neither OD nor OS or when that eye's list has no entry for
        /// the pattern.
        /// </summary>
        public static FrodoScanType GetFrodoScanType(SystemInfoModel.ScanID scanID, EyeSite eye)
        {
            FrodoScanTypeStatus frodoScanTypeStatus = GetFrodoScanTypeStatus(scanID, eye);
            FrodoScanType frodoScanType = null;
            if (frodoScanTypeStatus != null)
            {
                frodoScanType = frodoScanTypeStatus.frodoScan;
            }
            return frodoScanType;
        }

        /// <summary>
        /// Reads the lists from the current protocol's ExamStatus, not from the _examStatus field
        /// of this class; any eye other than OD or OS gives null.
        /// </summary>
        internal static FrodoScanTypeStatus GetFrodoScanTypeStatus(SystemInfoModel.ScanID scanID, EyeSite eye)
        {
            FrodoScanTypeStatusList scanList = null;
            if (eye == EyeSite.OD)
            {
                scanList = FrodoProtocol.ExamStatus.ODScans;
            }
            else if (eye == EyeSite.OS)
            {
                scanList = FrodoProtocol.ExamStatus.OSScans;
            }

            if (scanList == null) return null;

            FrodoScanTypeStatus frodoScanTypeStatus = null;

            PatternType pattern = OCTEngineInterop.TransformToPatternType(scanID);
            // The first entry whose pattern type matches wins; for example, if an OS list holds
            // entries with patterns A, B, B, a lookup for B returns the second entry.
            foreach (FrodoScanTypeStatus scanStatus in scanList)
            {
                if (scanStatus.frodoScan.Parameters.AcquisitionProtocol.PatternType == pattern)
                {
                    frodoScanTypeStatus = scanStatus;
                    break;
                }
            }
            return frodoScanTypeStatus;
        }

        private static ScanProtocol CreateScanProtocol()
        {
            string name = ClinicManager.FrodoProtocol.Name;

            ScanDefinitionList list = new ScanDefinitionList();
            // Only the OD scan list is used, so the protocol's scan definitions are those of the
            // OD scans.
            List<FrodoScanType> OCTLoScanDefinitions = ClinicManager.FrodoProtocol.FrodoODScans;

            foreach (FrodoScanType frodoScanType in OCTLoScanDefinitions)
            {
                ScanDefinition scandefinition = new ScanDefinition(frodoScanType);
                list.Add(scandefinition);
            }

            ScanProtocol scanProtocol = new ScanProtocol(name, list);
            return scanProtocol;
        }

        public static Subject CreateSubject(Patient patient)
        {

            RefractiveIndices refractiveIndices = GetRefractiveIndices(patient);

            Subject subject = new Subject(refractiveIndices);

            return subject;
        }

        private static RefractiveIndices GetRefractiveIndices(SYLELIN.SDOCT.DataManagement.Model.ZDB.Patient patient)
        {

            // These defaults of 0 and not valid stay in place for any eye the patient has no
            // eye-data entry for.
            double refractiveIndexOD = 0;
            double refractiveIndexOS = 0;
            bool osValid = false;
            bool odValid = false;

            GetRefractiveIndices(patient, ref refractiveIndexOD, ref refractiveIndexOS, ref odValid, ref osValid);

            RefractiveIndices refractiveIndices = new RefractiveIndices(refractiveIndexOD, refractiveIndexOS, odValid, osValid);

            return refractiveIndices;
        }

        private static void GetRefractiveIndices(SYLELIN.SDOCT.DataManagement.Model.ZDB.Patient patient, ref double refractiveIndexOD, ref double refractiveIndexOS, ref bool odValid, ref bool osValid)
        {
            // A null patient yields both indices 0 and both marked not valid.
            if (patient == null)
            {
                refractiveIndexOD = 0;
                refractiveIndexOS = 0;
                osValid = false;
                odValid = false;
                return;
            }

            // Each entry overwrites the values for its site, so with several entries for one eye
            // the last one wins; sites other than "OD" and "OS" are skipped.
            foreach (Entity entity in patient.EyeDataCollection)
            {
                EyeData eyeData = entity as EyeData;
                switch (eyeData.Site)
                {
                    case "OD":
                        // A null Sphere compares false here, as does int.MinValue, so both give 0
                        // and not valid; a Sphere of -2.5 gives an index of -2.5 marked valid.
                        if (eyeData.Sphere > int.MinValue)
                        {
                            refractiveIndexOD = eyeData.Sphere.Value;
                            odValid = true;
                        }
                        else
                        {
                            refractiveIndexOD = 0;
                            odValid = false;
                        }
                        break;
                    case "OS":
                        if (eyeData.Sphere > int.MinValue)
                        {
                            refractiveIndexOS = eyeData.Sphere.Value;
                            osValid = true;
                        }
                        else
                        {
                            refractiveIndexOS = 0;
                            osValid = false;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Read from Data on every access, unlike the scan protocol, which is built once.
        /// </summary>
        internal static FrodoProtocol FrodoProtocol
        {
            get { return Data.CurrentFrodoProtocol; }
        }

        /// <summary>
        /// Returns the session's reference scan for that eye, or null if none is set or the eye is
        /// neither OD nor OS.
        /// </summary>
        public static ReferenceScanInfo GetReferenceScanForVivid(EyeSite eyesite)
        {
            if (eyesite == EyeSite.OD)
            {
                return _referenceScanInfoForVividOD;
            }
            else if (eyesite == EyeSite.OS)
            {
                return _referenceScanInfoForVividOS;
            }

            return null;
        }

        /// <summary>
        /// A null scan clears that eye's slot; eyes other than OD and OS are ignored.
        /// </summary>
        public static void SetReferenceScanForVivid(ReferenceScanInfo referenceScan, EyeSite eyesite)
        {
            if (eyesite == EyeSite.OD)
            {
                _referenceScanInfoForVividOD = referenceScan;
            }
            else if (eyesite == EyeSite.OS)
            {
                _referenceScanInfoForVividOS = referenceScan;
            }
        }

        /// <summary>
        /// Resets both per-eye slots so the next session starts with no reference scans.
        /// </summary>
        public static void ClearReferenceScanForVividSession()
        {
            _referenceScanInfoForVividOD = null;
            _referenceScanInfoForVividOS = null;
        }

        /// <summary>
        /// Created new in the static constructor; the use counts in SaveAcquisition go through
        /// FrodoProtocol.ExamStatus instead.
        /// </summary>
        private static ExamStatus _examStatus;
        private static ScanProtocol _scanProtocol;
        /// <summary>
        /// One slot per eye, written only by SetReferenceScanForVivid and
        /// ClearReferenceScanForVividSession.
        /// </summary>
        private static ReferenceScanInfo _referenceScanInfoForVividOD;
        private static ReferenceScanInfo _referenceScanInfoForVividOS;
    }
}

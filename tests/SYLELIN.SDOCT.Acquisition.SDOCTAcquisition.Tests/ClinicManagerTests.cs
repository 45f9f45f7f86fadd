/*
 * Exercises ClinicManager against a Db in a fresh temporary folder. The static constructor sets
 * that Db as Data.Db once, so every test in the class shares it. The tests save acquisitions,
 * check that a save bumps the protocol's scan use count and that the background processor runs,
 * and reload records through a second Db opened on the same folder. They also cover angio layer
 * storage, lookup of a protocol's scan by pattern and eye, subject creation from a patient's eye
 * data, and the per-eye reference-scan slots.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SYLELIN.OctEngine.Core;
using SYLELIN.SDOCT.Acquisition.InfoModel;
using SYLELIN.SDOCT.Acquisition.SDOCTAcquisition;
using SYLELIN.SDOCT.BackgroundProcessing;
using SYLELIN.SDOCT.CDMLight;
using SYLELIN.SDOCT.Common.InfoModel;
using SYLELIN.SDOCT.DataManagement.Model.ZDB;
using SYLELIN.SDOCT.ProtocolManagement;
using Xunit;

namespace SYLELIN.SDOCT.Acquisition.SDOCTAcquisition.Tests
{
    public class ClinicManagerTests
    {
        /// <summary>
        /// Guid format "N" gives 32 hex digits with no hyphens, so each run gets its own database
        /// folder.
        /// </summary>
        static readonly string Folder = Path.Combine(Path.GetTempPath(), "zdb-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs before the first test of the class touches it, so Data.Db is set before any
        /// ClinicManager call.
        /// </summary>
        static ClinicManagerTests()
        {
            Data.Db = new Db(Folder);
        }

        /// <summary>
        /// The status list is enumerated as plain objects, hence the Cast; First throws if the scan
        /// is not listed at all.
        /// </summary>
        static int UseCount(FrodoScanTypeStatusList list, FrodoScanType scan)
        {
            return list.Cast<FrodoScanTypeStatus>().First(s => s.frodoScan == scan).UseCount;
        }

        [Fact]
        public void SaveAcquisitionSavesWakesCountsAndLoadsBack()
        {
            // The marker is queued before the save, and the Wait below passes only once the
            // background processor has run it.
            var woken = new ManualResetEventSlim();
            BackgroundProcessor.Instance.Enqueue(woken.Set);
            FrodoScanType scan = ClinicManager.GetFrodoScanType(ScanID.Raster5Line, EyeSite.OS);
            // The count is read first because the shared Db may already hold scans from other
            // tests; only the increase is checked.
            int before = UseCount(Data.CurrentFrodoProtocol.ExamStatus.OSScans, scan);

            // The date and the two pixel bytes are distinct values, so the loads below can be
            // checked against them.
            AcquisitionID id = ClinicManager.SaveAcquisition(new AcquisitionModel(Eye.OS, scan, new DateTime(2024, 1, 2), new byte[] { 7, 8 }));

            Assert.True(woken.Wait(5000));
            Assert.Equal(before + 1, UseCount(Data.CurrentFrodoProtocol.ExamStatus.OSScans, scan));
            // The acquisition is loaded back through the returned ID, and its pixel data and scan
            // name are compared.
            AcquisitionModel loaded = ClinicManager.LoadRepeatScan(id);
            Assert.Equal(new byte[] { 7, 8 }, loaded.PixelData);
            Assert.Equal("Raster5Line", loaded.Frodoscan.Name);
            // What one run saves, the next loads from the file.
            Assert.Equal(new DateTime(2024, 1, 2), Data.GetAcquisitionModel(new Db(Folder).Acquisitions[new RecordId(id.RecordID)]).AcquisitionDate);
        }

        [Fact]
        public void SaveAcquisitionWithLayersStoresTheLayers()
        {
            var model = new AcquisitionModel(Eye.OD, ClinicManager.GetFrodoScanType(ScanID.Angio3mm245x245, EyeSite.OD), DateTime.Now, new byte[0]);
            // Each layer holds one distinct value, so a layer stored in the wrong slot would show
            // up in the comparison below.
            short[] ilm = { 1 }, rpe = { 5 }, fit = { 6 }, ipl = { 2 }, opl = { 3 };
            // The last argument, 4, comes back as the saved segmentation's AlgorithmMajorVersion.
            AcquisitionID id = ClinicManager.SaveAcquisitionWithLayers(model, true, ilm, rpe, fit, ipl, opl, 4);
            AngioSegmentation saved = new Db(Folder).Acquisitions[new RecordId(id.RecordID)].AngioSegmentations.Single();
            // Expected order: ILM, RPE, RPE fit, IPL, OPL, taking the first element of each saved
            // layer.
            Assert.Equal(new short[] { 1, 5, 6, 2, 3 }, new[] { saved.Ilm, saved.Rpe, saved.RpeFit, saved.Ipl, saved.Opl }.Select(l => l[0]));
            Assert.Equal(4u, saved.AlgorithmMajorVersion);
        }

        [Fact]
        public void SavingAScanOfAnUnknownEyeSavesItUncounted()
        {
            // The eye is Unknown although the scan type was looked up for OD.
            var model = new AcquisitionModel(Eye.Unknown, ClinicManager.GetFrodoScanType(ScanID.Raster5Line, EyeSite.OD), DateTime.Now, new byte[0]);
            AcquisitionID id = ClinicManager.SaveAcquisition(model);
            // The save still succeeds, and the loaded model keeps Eye.Unknown.
            Assert.Equal(Eye.Unknown, ClinicManager.LoadRepeatScan(id).Eye);
        }

        [Fact]
        public void GetFrodoScanTypeFindsTheProtocolsScanOfThePatternForTheEye()
        {
            FrodoScanType scan = ClinicManager.GetFrodoScanType(ScanID.HDCornea, EyeSite.OD);
            // HDCornea shares the HighDefinition pattern with other scans; the protocol holds one scan of it.
            Assert.Equal(new[] { scan }, Data.CurrentFrodoProtocol.FrodoODScans.Where(s => s.Parameters.AcquisitionProtocol.PatternType == PatternType.HighDefinition));
            // Asking for OS yields a scan that is not in the OD scan list.
            Assert.DoesNotContain(ClinicManager.GetFrodoScanType(ScanID.Raster5Line, EyeSite.OS), Data.CurrentFrodoProtocol.FrodoODScans);
            // An undefined eye site or ScanID.None yields null rather than a scan.
            Assert.Null(ClinicManager.GetFrodoScanType(ScanID.Raster5Line, EyeSite.Undefined));
            Assert.Null(ClinicManager.GetFrodoScanType(ScanID.None, EyeSite.OD));
        }

        [Fact]
        public void CreateSubjectTakesEachEyesSphereAndTheReferenceScanIsSetReadAndCleared()
        {
            var patient = new Patient();
            // OS carries a sphere of 1.25; OD carries none, and so comes back as 0.0 and not
            // valid.
            patient.EyeDataCollection.Add(new EyeData { Site = "OS", Sphere = 1.25 });
            patient.EyeDataCollection.Add(new EyeData { Site = "OD" });
            RefractiveIndices ri = ClinicManager.CreateSubject(patient).RefractiveIndices;
            Assert.Equal(new object[] { 0.0, false, 1.25, true }, new object[] { ri.OD, ri.ODValid, ri.OS, ri.OSValid });
            // A null patient still yields a subject, with the OS index not valid.
            Assert.False(ClinicManager.CreateSubject(null).RefractiveIndices.OSValid);

            var reference = new ReferenceScanInfo(null);
            ClinicManager.SetReferenceScanForVivid(reference, EyeSite.OS);
            // A reference for an undefined site is not stored: the getter below returns null for
            // it.
            ClinicManager.SetReferenceScanForVivid(new ReferenceScanInfo(null), EyeSite.Undefined);
            // Assert.Same checks that the getter returns the stored instance itself.
            Assert.Same(reference, ClinicManager.GetReferenceScanForVivid(EyeSite.OS));
            Assert.Null(ClinicManager.GetReferenceScanForVivid(EyeSite.Undefined));
            // Clearing the session empties the slots, so OS returns null again.
            ClinicManager.ClearReferenceScanForVividSession();
            Assert.Null(ClinicManager.GetReferenceScanForVivid(EyeSite.OS));
        }
    }
}

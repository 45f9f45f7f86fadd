// Does the host application's part for the acquisition data parts (013 ClinicManager, 017 PatientRetriever,
// 021 FrodoAnalysis, 007 OctExamExtension): usage: AcquisitionDataExample.exe [database folder]
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Sylelin.Networking.ForumIntegrationModule.Iod.Module;
using Sylelin.Oct.Analysis.Core;
using Sylelin.Oct.Analysis.Interface;
using SYLELIN.OctEngine.Core;
using SYLELIN.SDOCT.Acquisition.InfoModel;
using SYLELIN.SDOCT.Acquisition.SDOCTAcquisition;
using SYLELIN.SDOCT.BackgroundProcessing;
using SYLELIN.SDOCT.CDMLight;
using SYLELIN.SDOCT.Common.InfoModel;
using SYLELIN.SDOCT.DataManagement.Model.ZDB;
using SYLELIN.SDOCT.NetworkingAdapters;
using SYLELIN.SDOCT.ProtocolManagement;

static class Program
{
    static void Main(string[] args)
    {
        // The database is opened first. With no argument it lives under the temp folder, and
        // because Db reloads zdb.dat, each run also reports the records of earlier runs.
        Data.Db = new Db(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "sylelin-zdb"));
        Console.WriteLine("Database {0}: {1} acquisitions, {2} patients saved before", Data.Db.FilePath, Data.Db.Acquisitions.Count(), Data.Db.Patients.Count());

        // 1. Save, wake the background processing, count the use; load back; save with layers.
        var woken = new ManualResetEventSlim();
        // The queued job only sets the event, so the Wait below tells whether the background
        // processor ran a job within 5000 ms; Wait returns false on timeout.
        BackgroundProcessor.Instance.Enqueue(woken.Set);
        FrodoScanType cube = ClinicManager.GetFrodoScanType(ScanID.MacularCombo200x200, EyeSite.OD);
        var model = new AcquisitionModel(Eye.OD, cube, DateTime.Now, new byte[] { 10, 20, 30 });
        // The returned RecordID is printed here and later wrapped in a RecordId for the Db
        // indexer.
        AcquisitionID id = ClinicManager.SaveAcquisition(model);
        // The use count comes from the current protocol's OD status entry for the same scan type
        // object; First throws if no entry matches.
        Console.WriteLine("1. Saved acquisition {0}; background job ran: {1}; {2} used {3} time(s)", id.RecordID, woken.Wait(5000),
            cube.Name, Data.CurrentFrodoProtocol.ExamStatus.ODScans.Cast<FrodoScanTypeStatus>().First(s => s.frodoScan == cube).UseCount);
        AcquisitionModel loaded = ClinicManager.LoadRepeatScan(id);
        Console.WriteLine("   Loaded back: eye {0}, scan {1}, {2} bytes", loaded.Eye, loaded.Frodoscan.Name, loaded.PixelData.Length);
        // The one three-value array is passed for all five layer arguments.
        short[] layer = { 1, 2, 3 };
        AcquisitionID withLayers = ClinicManager.SaveAcquisitionWithLayers(model, true, layer, layer, layer, layer, layer, 3);
        // The indexer throws KeyNotFoundException if the returned ID has no saved Acquisition.
        Console.WriteLine("   Acquisition {0} saved with {1} segmentation(s)", withLayers.RecordID, Data.Db.Acquisitions[new RecordId(withLayers.RecordID)].AngioSegmentations.Count);

        // 2. Scan types of the protocol.
        FrodoScanType raster = ClinicManager.GetFrodoScanType(ScanID.Raster5Line, EyeSite.OS);
        // Only the Undefined-eye lookup is tested for null; the OS result is dereferenced
        // directly.
        Console.WriteLine("2. Raster5Line OS: {0} ({1}); for an undefined eye: {2}", raster.Name, raster.Parameters.AcquisitionProtocol.PatternType,
            ClinicManager.GetFrodoScanType(ScanID.Raster5Line, EyeSite.Undefined) == null ? "null" : "found");

        // 3. Subject and reference scan.
        var patient = new SYLELIN.SDOCT.DataManagement.Model.ZDB.Patient();
        // OD has a sphere value and OS none, so the two refractive results can be compared.
        patient.EyeDataCollection.Add(new EyeData { Site = "OD", Sphere = -2.5 });
        patient.EyeDataCollection.Add(new EyeData { Site = "OS" });
        RefractiveIndices ri = ClinicManager.CreateSubject(patient).RefractiveIndices;
        Console.WriteLine("3. Subject: OD {0} (valid {1}), OS {2} (valid {3})", ri.OD, ri.ODValid, ri.OS, ri.OSValid);
        ClinicManager.SetReferenceScanForVivid(ClinicManager.LoadReferenceScan(id), EyeSite.OD);
        Console.Write("   Reference scan OD set: {0}", ClinicManager.GetReferenceScanForVivid(EyeSite.OD) != null);
        // The reference scan is read before and after clearing the session, so the output shows
        // what the clear removed.
        ClinicManager.ClearReferenceScanForVividSession();
        Console.WriteLine(", after clearing: {0}", ClinicManager.GetReferenceScanForVivid(EyeSite.OD) != null);

        // 4. FORUM patient to stored patient.
        var forumPatient = new PatientModule
        {
            PatientId = "P-1001", IssuerOfPatientId = "FORUM", PatientsBirthDate = new DateTime(1970, 3, 5), PatientsSex = "F",
            PatientsName = new PersonName { Firstname = "Ann", Lastname = "Smith" },
        };
        var retriever = new PatientRetriever(Data.Db);
        var stored = retriever.Retrieve(forumPatient);
        // Retrieve is called twice with the same patient; the two record IDs show whether the
        // second call finds the stored record or adds another.
        Console.WriteLine("4. Patient {0} of {1}: record {2}; retrieved again: record {3}", stored.Id.Value, stored.IdIssuer.Name, stored.RecordId, retriever.Retrieve(forumPatient).RecordId);

        // 5. Protocol keys.
        var analysis = new FrodoAnalysis(new SYLELIN.Core.Model.ZDB.Protocol
        {
            CodeValue = "OCT-ANGIO", Version = "1", CodeMeaning = "Angiography",
            CodingScheme = new SYLELIN.Core.Model.ZDB.CodingScheme { Designator = "99SYL", Version = "2", ContextGroupExtensionCreatorUID = "1.2.3" },
        });
        var key = new ProtocolKey { code = "OCT-ANGIO", version = "1", designator = "99SYL", schemeVersion = "2", creatorUID = "1.2.3" };
        bool all = analysis.MatchByUniqueKeys(key);
        // Only the version changes after the first match, so the second result reflects that one
        // key.
        key.version = "2";
        Console.WriteLine("5. {0} matches its keys: {1}; with another version: {2}", analysis.AnalysisType, all, analysis.MatchByUniqueKeys(key));

        // 6. Patient age at the exam.
        var exam = new OctExam { Patient = new Sylelin.Oct.Analysis.Interface.Patient { DateOfBirth = stored.BirthDate }, AcquisitionDate = new DateTime(2020, 3, 4) };
        Console.Write("6. Age on {0:d}: {1} ({2:F3})", exam.AcquisitionDate, exam.PatientAge(), exam.PatientAgeFloat());
        // A null birth date shows what both age methods return when no age can be computed.
        exam.Patient.DateOfBirth = null;
        Console.WriteLine("; unknown birth date: {0} ({1})", exam.PatientAge(), exam.PatientAgeFloat());
    }
}

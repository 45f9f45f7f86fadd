/*
 * Retrieves a patient from a patient module against a Db in a fresh temporary folder. The first
 * call creates and saves a new patient. A second Db opened on the same folder then finds that
 * patient by ID and issuer. The same ID under another issuer yields a second patient, and the
 * folder ends up holding two.
 */
using System;
using System.IO;
using System.Linq;
using Sylelin.Networking.ForumIntegrationModule.Iod.Module;
using SYLELIN.SDOCT.DataManagement.Model.ZDB;
using Xunit;

namespace SYLELIN.SDOCT.NetworkingAdapters.Tests
{
    public class PatientRetrieverTests
    {
        [Fact]
        public void RetrieveCreatesAndSavesANewPatientAndReturnsTheStoredOneAfterwards()
        {
            string folder = Path.Combine(Path.GetTempPath(), "zdb-tests-" + Guid.NewGuid().ToString("N"));
            var module = new PatientModule { PatientId = "42", IssuerOfPatientId = "FORUM", PatientsSex = "M", PatientsBirthDate = new DateTime(1960, 1, 1) };

            var created = new PatientRetriever(new Db(folder)).Retrieve(module);
            Assert.False(created.RecordId.IsNull());
            // Fields the module does not carry come back empty: LastName is "".
            Assert.Equal("", created.LastName);

            // A later run finds the saved patient; the same ID from another issuer is another patient.
            var db = new Db(folder);
            // A new Db on the same folder reads what the first call saved, so the stored patient
            // is found rather than created.
            var found = new PatientRetriever(db).Retrieve(module);
            Assert.Equal(created.RecordId, found.RecordId);
            Assert.Equal(new DateTime(1960, 1, 1), found.BirthDate);
            module.IssuerOfPatientId = "OTHER";
            Assert.NotEqual(created.RecordId, new PatientRetriever(db).Retrieve(module).RecordId);
            // Counted through a third Db on the folder: the original patient and the one for the
            // other issuer.
            Assert.Equal(2, new Db(folder).Patients.Count());
        }
    }
}

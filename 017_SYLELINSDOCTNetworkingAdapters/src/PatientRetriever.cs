/*
 * Looks up or creates a local patient record from an archive patient, storing it when it is new.
 * Retrieve builds a patient item from the archive's identity fields through PatientUI, fetches the
 * matching patient, and saves it only when it has no record id yet.
 */
using System;

using SYLELIN.Core.DataAccess.ZDB;
using SYLELIN.Core.Model.ZDB;
using SYLELIN.SDOCT.DataManagement.Model.ZDB;
using SYLELIN.Utility.Logging;

using Sylelin.Networking.ForumIntegrationModule.Iod.Module;

namespace SYLELIN.SDOCT.NetworkingAdapters
{
    class PatientRetriever
    {
        public PatientRetriever(SYLELIN.SDOCT.DataManagement.Model.ZDB.Db db)
        {
            _db = db;
        }

        /// <summary>
        /// A patient counts as stored when its RecordId is not null; a null RecordId means it has
        /// not been written yet.
        /// </summary>
        private static bool IsPersistent(SYLELIN.Core.Model.ZDB.Patient patient)
        {
            bool isPersistent = true;

            RecordId recordId = patient.RecordId;
            if (patient.RecordId.IsNull())
                isPersistent = false;

            return isPersistent;
        }

        private SYLELIN.SDOCT.DataManagement.Model.ZDB.Db _db { get; set; }

        public SYLELIN.Core.Model.ZDB.Patient Retrieve(PatientModule archivePatient)
        {
            // Each name part falls back to an empty string when PatientsName is null, so a patient
            // without a name still gets an item.
            var patientItem = SYLELIN.Core.PatientSupport.PatientUI.PatientUI.CreatePatientItem(_db, archivePatient.PatientId,
                                                archivePatient.PatientsName == null ? "" : archivePatient.PatientsName.Firstname,
                                                archivePatient.PatientsName == null ? "" : archivePatient.PatientsName.Middlename,
                                                archivePatient.PatientsName == null ? "" : archivePatient.PatientsName.Lastname,
                                                archivePatient.PatientsName == null ? "" : archivePatient.PatientsName.Prefix,
                                                archivePatient.PatientsName == null ? "" : archivePatient.PatientsName.Suffix,
                                                archivePatient.IssuerOfPatientId,
                                                archivePatient.PatientsBirthDate,
                                                archivePatient.PatientsSex, false);

            var dataPatient = SYLELIN.Core.PatientSupport.PatientUI.PatientUI.GetPatient(patientItem);
            // Patients that are already stored are returned unchanged, so only new patients are
            // logged and saved.
            if (IsPersistent(dataPatient))
                return dataPatient;

            Logger.Log.DebugFormat("Add new patient from forum Issuer ={1} ID={0}", dataPatient.Id.Value, dataPatient.IdIssuer.Name);
            dataPatient.Update();

            return dataPatient;
        }

        /// <summary>
        /// Matching is exact and case-sensitive: only "M", "F" and "O" are recognised, and any
        /// other value, including null or "m", gives Unknown.
        /// </summary>
        private static SYLELIN.Core.DataAccess.ZDB.Patient.Gender_ SexToGender(string sex)
        {
            switch(sex)
            {
                case "M":
                    return SYLELIN.Core.DataAccess.ZDB.Patient.Gender_.Male;
                
                case "F":
                    return SYLELIN.Core.DataAccess.ZDB.Patient.Gender_.Female;

                case "O":
                    return SYLELIN.Core.DataAccess.ZDB.Patient.Gender_.Other;

                default:
                    return SYLELIN.Core.DataAccess.ZDB.Patient.Gender_.Unknown;
            }
        }

        private static DateTime MergeTimeAndDate(DateTime date, DateTime time)
        {
            // The result takes its day from date and its clock time from time, so 14:30:05.250 on
            // any day keeps that day. Ticks finer than a millisecond are dropped, and the Kind is
            // Unspecified.
            return new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second, time.Millisecond);
        }
    }
}

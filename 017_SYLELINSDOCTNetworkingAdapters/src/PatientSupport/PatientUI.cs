using System;
using System.Linq;
using SYLELIN.SDOCT.DataManagement.Model.ZDB;

namespace SYLELIN.Core.PatientSupport.PatientUI
{
    /// <summary>A patient as the patient list shows it.</summary>
    public class PatientItem
    {
        internal PatientItem(SYLELIN.Core.Model.ZDB.Patient patient)
        {
            Patient = patient;
        }

        internal SYLELIN.Core.Model.ZDB.Patient Patient { get; private set; }
    }

    public static class PatientUI
    {
        /// <summary>
        /// The item of the patient stored under this ID and issuer; when there is none, an item for a
        /// new patient with these details, attached to the database but not yet saved. With
        /// updateExisting, a stored patient takes the given name, birth date and sex (unsaved).
        /// </summary>
        public static PatientItem CreatePatientItem(Db db, string id, string firstName, string middleName, string lastName,
            string prefix, string suffix, string issuer, DateTime? birthDate, string sex, bool updateExisting)
        {
            if (db == null) throw new ArgumentNullException("db");
            SYLELIN.Core.Model.ZDB.Patient patient = db.Patients.FirstOrDefault(p =>
                p.Id != null && p.Id.Value == id && (p.IdIssuer == null ? null : p.IdIssuer.Name) == issuer);
            bool isNew = patient == null;
            if (isNew)
            {
                patient = new Patient { Id = new SYLELIN.Core.Model.ZDB.Identifier(id), IdIssuer = new SYLELIN.Core.Model.ZDB.Issuer(issuer) };
                patient.AttachTo(db);
            }
            if (isNew || updateExisting)
            {
                patient.FirstName = firstName;
                patient.MiddleName = middleName;
                patient.LastName = lastName;
                patient.Prefix = prefix;
                patient.Suffix = suffix;
                patient.BirthDate = birthDate;
                patient.Sex = sex;
            }
            return new PatientItem(patient);
        }

        public static SYLELIN.Core.Model.ZDB.Patient GetPatient(PatientItem item)
        {
            return item.Patient;
        }
    }
}

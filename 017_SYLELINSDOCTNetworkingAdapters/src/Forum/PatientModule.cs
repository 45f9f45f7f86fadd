using System;

namespace Sylelin.Networking.ForumIntegrationModule.Iod.Module
{
    /// <summary>The patient module of a DICOM object from the FORUM archive.</summary>
    public class PatientModule
    {
        public string PatientId { get; set; }
        public PersonName PatientsName { get; set; }
        public string IssuerOfPatientId { get; set; }
        public DateTime? PatientsBirthDate { get; set; }
        /// <summary>DICOM code: "M", "F" or "O"; anything else is unknown.</summary>
        public string PatientsSex { get; set; }
    }

    /// <summary>A DICOM person name split into its parts.</summary>
    public class PersonName
    {
        public string Firstname { get; set; }
        public string Middlename { get; set; }
        public string Lastname { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
    }
}

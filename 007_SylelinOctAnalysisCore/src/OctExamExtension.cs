/*
 * Computes a patient's age at the exam's acquisition date from the patient's birth date, either in
 * whole completed years or as fractional years, with a sentinel value when no birth date is
 * recorded.
 */
namespace Sylelin.Oct.Analysis.Core
{
    #region Using Directives

    using Sylelin.Oct.Analysis.Interface;

    #endregion

    /// <summary>
    ///     OCT exam extensions
    /// </summary>
    public static class OctExamExtension
    {
        #region Public Methods

        /// <summary>
        ///     Patients the age.
        /// </summary>
        /// <param name="exam">The exam.</param>
        public static int PatientAge(this OctExam exam)
        {
            // -1 is returned when the birth date is missing.
            var age = -1;

            if (exam.Patient.DateOfBirth != null)
            {
                var birth = exam.Patient.DateOfBirth.Value;
                var today = exam.AcquisitionDate;
                age = today.Year - birth.Year;
                // Drops one year if the birthday hasn't been reached yet in the acquisition year:
                // a patient born on the 15th of June and scanned on the 14th of June twenty years
                // later gets 19.
                if (today.Month < birth.Month ||
                    (today.Month == birth.Month && today.Day < birth.Day))
                {
                    age = age - 1;
                }
            }
            return age;
        }


        public static float PatientAgeFloat(this OctExam exam)
        {
            if (exam.Patient.DateOfBirth == null)
            {
                return float.NaN;
            }
            // Whole days divided by 365.25 averages in leap years, so 3652 days gives about
            // 9.9986.
            return System.Convert.ToSingle((exam.AcquisitionDate - exam.Patient.DateOfBirth.Value).Days / 365.25);
        }


        #endregion
    }
}

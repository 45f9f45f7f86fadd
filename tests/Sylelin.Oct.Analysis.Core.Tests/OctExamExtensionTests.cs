/*
 * Tests the PatientAge and PatientAgeFloat extensions on OctExam, using exams that carry only a
 * birth date and an acquisition date.
 */
using System;
using Sylelin.Oct.Analysis.Interface;
using Xunit;

namespace Sylelin.Oct.Analysis.Core.Tests
{
    public class OctExamExtensionTests
    {
        static OctExam Exam(DateTime? birth, DateTime scan)
        {
            return new OctExam { Patient = new Patient { DateOfBirth = birth }, AcquisitionDate = scan };
        }

        [Fact]
        public void PatientAgeCountsWholeYearsAtTheAcquisitionDate()
        {
            // A scan one day before the 40th birthday gives 39, and a scan on the birthday gives
            // 40.
            Assert.Equal(39, Exam(new DateTime(1980, 5, 15), new DateTime(2020, 5, 14)).PatientAge());
            Assert.Equal(40, Exam(new DateTime(1980, 5, 15), new DateTime(2020, 5, 15)).PatientAge());
            // Ten calendar years from 2000-01-01 span 3653 days, so 3652 days falls one day short;
            // 9.9986 is compared to 3 decimal places.
            Assert.Equal(9.9986f, Exam(new DateTime(2000, 1, 1), new DateTime(2000, 1, 1).AddDays(3652)).PatientAgeFloat(), 3);
        }

        [Fact]
        public void AnUnknownBirthDateGivesMinusOneAndNaN()
        {
            // A null birth date yields -1 from the integer age and NaN from the float age.
            Assert.Equal(-1, Exam(null, DateTime.Now).PatientAge());
            Assert.True(float.IsNaN(Exam(null, DateTime.Now).PatientAgeFloat()));
        }
    }
}

/*
 * Carries diagnostic TestResult values over WCF. All members are private and are set only by the
 * constructor or the serializer. ToTestResult reads them back to rebuild the core object. Two
 * static helpers convert whole arrays and lists element by element and keep their order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using SYLELIN.OctEngine.Core.Diagnostics;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContractAttribute]
    public class TestResultData
    {
        public TestResultData(TestResult testResult)
        {
            ActualValue = testResult.ActualValue;
            Description = testResult.Description;
            MaxValue = testResult.MaxValue;
            MinValue = testResult.MinValue;
            PassedTest = testResult.PassedTest;
            Test = testResult.Test;
        }

        public TestResult ToTestResult()
        {
            // The core constructor takes Test, PassedTest, Description, ActualValue, MaxValue and
            // MinValue in that order. The last four are strings, so a misordered pair would still
            // compile.
            return new TestResult(Test, PassedTest, Description, ActualValue, MaxValue, MinValue);
        }

        [DataMemberAttribute]
        private string ActualValue { get; set; }

        [DataMemberAttribute]
        private string Description { get; set; }

        [DataMemberAttribute]
        private string MaxValue { get; set; }

        [DataMemberAttribute]
        private string MinValue { get; set; }

        [DataMemberAttribute]
        private bool PassedTest { get; set; }

        [DataMemberAttribute]
        private TestItem Test { get; set; }

        /// <summary>
        /// An empty array yields an empty collection. A null array throws in the foreach, and a
        /// null element throws when ToTestResult is called on it.
        /// </summary>
        public static Collection<TestResult> ConvertDataArrayToTestResultCollection(TestResultData[] dataArray)
        {
            Collection<TestResult> result = new Collection<TestResult>();
            foreach (TestResultData data in dataArray)
            {
                result.Add(data.ToTestResult());
            }

            return result;
        }

        /// <summary>
        /// The output array has the same length and order as the list; a null list throws in the
        /// foreach.
        /// </summary>
        public static TestResultData[] ConvertTestResultListToDataArrayT(List<TestResult> testResults)
        {
            List<TestResultData> resultList = new List<TestResultData>();
            foreach (TestResult testResult in testResults)
            {
                resultList.Add(new TestResultData(testResult));
            }
            return resultList.ToArray();
        }
    }
}

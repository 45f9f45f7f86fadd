/*
 * Ships a diagnostics test result list as an array of TestResultData, converted by the
 * TestResultData helpers on the way out and turned back into a list by ToDiagnosticsEventArgs.
 */
using System.Linq;
using System.Runtime.Serialization;
using SYLELIN.OctEngine.Core.Diagnostics;


namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class DiagnosticsEventData
    {
        public DiagnosticsEventData(DiagnosticsEventArgs eventArgs)
        {
            ResultsList = TestResultData.ConvertTestResultListToDataArrayT(eventArgs.ResultsList);
        }

        [DataMember]
        public TestResultData[] ResultsList { get; set; }

        public DiagnosticsEventArgs ToDiagnosticsEventArgs()
        {
            return new DiagnosticsEventArgs(TestResultData.ConvertDataArrayToTestResultCollection(ResultsList).ToList());
        }
    }
}

/*
 * Holds process-wide diagnostic switches and converts them to and from a pipe-separated string so
 * they can be passed around as text. The volatile flags make each latest write visible across
 * threads, although the five are not updated as one unit.
 */
namespace Sylelin.Networking.Gateway
{
    public static class DebugOutputState
    {
         public static volatile bool DumpRequest;
         public static volatile bool DumpResponse;
         public static volatile bool DumpXmlAndCommand;
         public static volatile bool UseExtendedLog;
         public static volatile bool LogBroadcastRequests;

        public static void Clear()
        {
            LogBroadcastRequests = DumpResponse = DumpRequest = DumpXmlAndCommand = UseExtendedLog = false;
        }

        /// <summary>
        /// Expects the field order that GetAsString writes, and bool.Parse accepts its "True" and
        /// "False" output. Fewer than five non-empty fields, or any other word, throws; empty
        /// fields are dropped, which shifts the later values.
        /// </summary>
        public static void SetFromString(string serializedAsString)
        {
            var values = serializedAsString.Split(CommonValues.GatewayStringFieldSeparators,
                System.StringSplitOptions.RemoveEmptyEntries);
            DumpRequest = bool.Parse(values[0]);
            DumpResponse = bool.Parse(values[1]);
            DumpXmlAndCommand = bool.Parse(values[2]);
            UseExtendedLog = bool.Parse(values[3]);
            LogBroadcastRequests = bool.Parse(values[4]);
        }

        public static string GetAsString()
        {
            return string.Format("{0}|{1}|{2}|{3}|{4}", DumpRequest, DumpResponse, DumpXmlAndCommand, UseExtendedLog, LogBroadcastRequests);
        }
    }
}

/*
 * Exposes six debug switches as static properties and round-trips them through one delimited
 * string; five forward to DebugOutputState, while RestrictConcurrency is stored here.
 */
using System;

namespace Sylelin.Networking.Gateway
{
    public static class UndocumentedSettings
    {
        public static bool DumpRequest { get => DebugOutputState.DumpRequest; set => DebugOutputState.DumpRequest = value; }
        public static bool DumpResponse { get => DebugOutputState.DumpResponse; set => DebugOutputState.DumpResponse = value; }
        public static bool DumpXmlAndCommand { get => DebugOutputState.DumpXmlAndCommand; set => DebugOutputState.DumpXmlAndCommand = value; }
        public static bool UseExtendedLog { get => DebugOutputState.UseExtendedLog; set => DebugOutputState.UseExtendedLog = value; }
        public static bool LogBroadcastRequests { get => DebugOutputState.LogBroadcastRequests; set => DebugOutputState.LogBroadcastRequests = value; }
        public static bool RestrictConcurrency { get; set; }

        public static string GetAsString()
        {
            // Field order here must match the indexes read in SetFromString; booleans print as
            // "True"/"False", e.g. "True|False|False|True|False|False".
            return string.Format("{0}|{1}|{2}|{3}|{4}|{5}", DumpRequest, DumpResponse, DumpXmlAndCommand, UseExtendedLog, LogBroadcastRequests, RestrictConcurrency);
        }

        public static void SetFromString(string serializedAsString)
        {
            // RemoveEmptyEntries collapses repeated separators; with fewer than six fields an
            // IndexOutOfRangeException is thrown, and settings assigned before the failing index
            // keep their new values.
            var fields = serializedAsString.Split(CommonValues.GatewayStringFieldSeparators, StringSplitOptions.RemoveEmptyEntries);
            // bool.Parse accepts "True"/"False" in any case and throws FormatException on other
            // text.
            DumpRequest = bool.Parse(fields[0]);
            DumpResponse = bool.Parse(fields[1]);
            DumpXmlAndCommand = bool.Parse(fields[2]);
            UseExtendedLog = bool.Parse(fields[3]);
            LogBroadcastRequests = bool.Parse(fields[4]);
            RestrictConcurrency = bool.Parse(fields[5]);
        }
    }
}

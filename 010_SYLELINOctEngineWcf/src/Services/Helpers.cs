/*
 * Diagnostic helpers for the WCF services. GetIPAddress reads the caller's address and port from
 * the current operation's incoming message properties. The Report methods each open a named
 * ApplicationStatus report, add key/value pairs and submit it. They cover connection events,
 * connection counts, callback timing and frame sizes. The two frame-log methods first check
 * whether status logging is enabled and return early when it is off.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Utility;

namespace SYLELIN.OctEngine.Wcf.Services
{
    internal static class Helpers
    {
        /// <summary>
        /// Must be called on a thread that is handling a WCF operation, because
        /// OperationContext.Current is read without a null check.
        /// </summary>
        internal static string GetIPAddress()
        {
            try
            {
                OperationContext context = OperationContext.Current;
                MessageProperties prop = context.IncomingMessageProperties;
                string fullMessage = context.Channel.RemoteAddress == null ? "" : context.Channel.RemoteAddress.Uri.ToString();

                RemoteEndpointMessageProperty endpoint = prop.ContainsKey(RemoteEndpointMessageProperty.Name) ? prop[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty : null;
                // Mono's NetTcp transport does not add the remote endpoint property: no address then.
                if (endpoint == null)
                {
                    return "";
                }
                // The result is the remote address, a colon and the port number.
                string ipAddress = endpoint.Address + ":" + endpoint.Port;
                return ipAddress;
            }
            catch (ArgumentException)
            {
                // An ArgumentException raised while reading the message properties is turned into
                // an empty address instead of failing the caller.
                return "";
            }
        }

        internal static void ReportStatusConnection(int sessionId, string connectionType)
        {
            StatusReport statusReport = ApplicationStatus.OpenStatusReport("connectionLog");
            statusReport.Report("clientIP", GetIPAddress());
            statusReport.Report("sessionId", sessionId);
            statusReport.Report("type", connectionType);
            statusReport.Submit();
        }

        internal static void ReportConnectionCount(int connectionCount)
        {
            StatusReport statusReport = ApplicationStatus.OpenStatusReport("connectionCount");
            statusReport.Report("connectionCount", connectionCount);
            statusReport.Submit();
        }

        /// <summary>
        /// Writes a callbackLog entry with the record's description and duration, then sends the
        /// same values to the debug channel with both numbers cast to int.
        /// </summary>
        internal static void ReportCallback(EventRecord eventRecord, long elapsedMilliseconds)
        {
            long messageLength = -1;
            StatusReport statusReport = ApplicationStatus.OpenStatusReport("callbackLog");
            statusReport.Report("callback", eventRecord.ToDescription());
            statusReport.Report("duration", elapsedMilliseconds);
            statusReport.Report("size", messageLength);
            statusReport.Submit();

            ApplicationStatus.ReportDebugData(
                "WCF",
                "Callback",
                eventRecord.ToDescription(),
                (int)elapsedMilliseconds,
                (int)messageLength
            );
        }

        internal static void ReportOctFrameLog(int frameSize)
        {
            // The check runs before OpenStatusReport, so no report is even opened while logging is
            // off; the other helpers here open theirs unconditionally.
            if (!StatusReport.IsStatusLoggingEnabled)
                return;

            StatusReport statusReport = ApplicationStatus.OpenStatusReport("octFrameLog");
            statusReport.Report("frameSize", frameSize);
            statusReport.Submit();
        }

        internal static void ReportFundusFrameLog(int frameSize)
        {
            if (!StatusReport.IsStatusLoggingEnabled)
                return;

            StatusReport statusReport = ApplicationStatus.OpenStatusReport("fundusFrameLog");
            statusReport.Report("frameSize", frameSize);
            statusReport.Submit();
        }

    }
}

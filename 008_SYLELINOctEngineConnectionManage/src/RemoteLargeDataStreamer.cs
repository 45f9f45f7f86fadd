/*
 * Copies a block of remote data, identified by an integer id, into a caller's byte array through
 * the session's large-data proxy, then closes the remote stream. The instance methods bind a
 * stored session to the static versions, which do the work and report timing and failures through
 * ApplicationStatus.
 */
using System;
using System.Diagnostics;
using System.IO;
using SYLELIN.OctEngine.Wcf.Utility;
using SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer;

namespace SYLELIN.OctEngine.ConnectionManager
{
    internal class RemoteLargeDataStreamer : ILargeDataStreamer
    {
        ClientSession _clientSession;

        public RemoteLargeDataStreamer(ClientSession clientSession)
        {
            _clientSession = clientSession;
        }

        public bool TransferToBuffer(int dataId, byte[] destinationBuffer, int transferLength)
        {
            return TransferToBuffer(_clientSession, dataId, destinationBuffer, transferLength);
        }

        public void CloseBuffer(int dataId)
        {
            CloseBuffer(_clientSession, dataId);
        }

        public static bool TransferToBuffer(ClientSession clientSession, int dataId, byte[] destinationBuffer, int transferLength)
        {
            LargeDataProxyWrapper proxy = clientSession.LargeDataProxyWrapper;

            Stream sourceStream;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Starts true and is cleared only after the read finishes, so the negated value
            // returned at the end is true only when no exception was thrown.
            bool success = true;

            try
            {
                sourceStream = proxy.GetTransferStream(dataId);
                if (sourceStream == null)
                {
                    // A null stream becomes an exception so it takes the same reporting path as a
                    // failed read.
                    throw new InvalidOperationException("Uanble to get remote data stream with data id '" + dataId.ToString() + "'");
                }

                sourceStream.ReadToEnd(destinationBuffer, transferLength);
                success = false;
            }
            catch (Exception ex)
            {
                ApplicationStatus.ReportException(ex, "Streaming failed.  Frame may be dropped.");
            }
            // Reached after success or a caught failure, so this id's stream is closed either way.
            proxy.CloseTransferStream(dataId);

            // Elapsed milliseconds and the requested length are reported even when the transfer
            // failed.
            ApplicationStatus.ReportDebugData("WCF", "Stream", "RemoteLargeDataStreamer.TransferToBuffer", sw.ElapsedMilliseconds, transferLength);

            return (!success);
        }

        public static void CloseBuffer(ClientSession clientSession, int dataId)
        {
            LargeDataProxyWrapper proxy = clientSession.LargeDataProxyWrapper;
            proxy.CloseTransferStream(dataId);
        }
    }
}

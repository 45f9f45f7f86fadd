using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SYLELIN.OctEngine.Wcf.Services.Utility
{
    /// <summary>Allows OCT Engine host and Test Stand clocks to be synchronized by sending ping type messages back and forth and measuring the network delay.</summary>
    public sealed class ClockSynchronizer : IDisposable
    {
        /// <summary>Port.</summary>
        private const int PORT = 2999;
        /// <summary>Number of samples to use.</summary>
        private const int SAMPLES = 500;
        /// <summary>Client (Test Stand) IP address.</summary>
        private IPAddress _ip;
        /// <summary>Network endpoint.</summary>
        private EndPoint _endPoint;
        /// <summary>Count of samples received.</summary>
        private int _sampleCount;
        /// <summary>Network socket.</summary>
        private Socket _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        /// <summary>Clock message used to send back and forth.</summary>
        private ClockMessage _clockMessage = new ClockMessage(10);
        /// <summary>Array of latencies associated with each sample.</summary>
        private int[] _latencies = new int[SAMPLES];

        /// <summary>Constructor.</summary>
        /// <param name="clientAddress">Test Stand ip address.</param>
        public ClockSynchronizer(string clientAddress)
        {
            // Parse throws on a string that is not an IP address.
            _ip = IPAddress.Parse(clientAddress);
        }

        /// <summary>Synchronizes master (OCT Engine) clock with slave (Test Stand) clock.</summary>
        public void SynchronizeMaster()
        {
            // The master sends to the test station's address on the fixed port.
            _endPoint = new IPEndPoint(_ip, PORT);
            // Sends 1000 messages, twice the number of samples the slave needs, so lost packets
            // can be tolerated.
            for (short i = 0; i < 1000; i++)
            {
                // The sequence number is stamped into each message along with the current time.
                _clockMessage.SetData(i);
                _socket.SendTo(_clockMessage.Buffer, SocketFlags.None, _endPoint);
                // 20 ms between sends spaces the 1000 messages over about 20 seconds.
                Thread.Sleep(20);
            }
        }

        /// <summary>Synchronizes slave (Test Stand) clock with master (OCT Engine) clock.</summary>
        public void SynchronizeSlave()
        {
            _endPoint = new IPEndPoint(_ip, PORT);
            // The slave binds to the given address on the fixed port and then waits for messages.
            _socket.Bind(_endPoint);
            _clockMessage = new ClockMessage(10);
            // One receive is posted here; the callback posts the next one until enough samples
            // arrive.
            _socket.BeginReceiveFrom(_clockMessage.Buffer, 0, _clockMessage.Buffer.Length, SocketFlags.None, ref _endPoint, MessageReceivedCallback, this);
        }

        /// <summary>Message received callback method.</summary>
        /// <param name="result">Asynchronous result.</param>
        private void MessageReceivedCallback(IAsyncResult result)
        {
            // A fresh endpoint receives the sender's address; it is not kept after the callback.
            EndPoint endPoint = new IPEndPoint(IPAddress.Parse("0.0.0.0"), 0);
            Socket socket = _socket;
            if (socket == null)
            {
                return;
            }
            try
            {
                socket.EndReceiveFrom(result, ref endPoint);
                _clockMessage.ProcessMessage();
                // Ignore invalid message samples
                if (_clockMessage.Sequence > 0)
                {
                    // Delay is receive time minus the sent time carried in the message, so it
                    // includes clock offset as well as network time.
                    _latencies[_sampleCount] = _clockMessage.DelayMilliseconds;
                    _sampleCount++;
                }
            }
            catch (SocketException e)
            {
                // A socket error drops that sample but the receive loop continues below.
                Console.WriteLine("Error " + e.Message);
            }
            catch (ObjectDisposedException)
            {
                // The socket was closed by Dispose; no further receive is posted.
                return;
            }
            if (_sampleCount >= SAMPLES)
            {
                // The smallest delay is the sample with the least network time, so shifting the
                // clock back by it takes out most of the offset; e.g. a minimum of 35 ms moves the
                // clock back 35 ms.
                ConsistentClock.Adjust((_latencies.Min()) * -1);
                // The beeps signal locally that synchronization finished; no further receive is
                // posted.
                Console.Beep();
                Console.Beep();
                Thread.Sleep(10);
                Console.Beep();
            }
            else
            {
                _socket.BeginReceiveFrom(_clockMessage.Buffer, 0, _clockMessage.Buffer.Length, SocketFlags.None, ref _endPoint, MessageReceivedCallback, this);
            }
        }

        #region IDisposable implementation

        /// <summary>Disposes object.</summary>
        public void Dispose()
        {
            if (_socket != null)
            {
                // Closing the socket ends any pending receive; the field is cleared so a second
                // Dispose does nothing.
                _socket.Close();
                _socket = null;
            }
        }

        #endregion
    }
}

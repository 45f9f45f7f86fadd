/*
 * Packs and unpacks a small UDP timing packet. SetData writes a sequence number and the sender's
 * ConsistentClock time of day into Buffer. ProcessMessage reads them back on the receiver, stamps
 * the arrival time and rebuilds SentTime, so DelayMilliseconds gives the one-way delay.
 * ClockSynchronizer sends these messages and collects delays, skipping messages whose Sequence is
 * not positive.
 */
using System;

namespace SYLELIN.OctEngine.Wcf.Services.Utility
{
    /// <summary>Clock message class used to synchronize clocks between server and client.</summary>
    public class ClockMessage
    {
        /// <summary>Packet length.</summary>
        private int _packetLength;

        /// <summary>Message buffer.</summary>
        public byte[] Buffer { get; set; }
        public short Sequence { get; set; }
        public DateTime SentTime { get; set; }
        public DateTime ReceivedTime { get; set; }

        /// <summary>Constructor.</summary>
        /// <param name="packetLength">Packet length.</param>
        public ClockMessage(int packetLength)
        {
            _packetLength = packetLength;
            // In the buffer, byte 0 holds the low sequence byte and bytes 1-3 hold hour, minute
            // and second. Bytes 4-5 hold the milliseconds and bytes 6-7 the sequence, each as a
            // short in machine byte order. The last byte copies byte 0, so packetLength must be at
            // least 9 or that copy overwrites byte 7.
            Buffer = new byte[_packetLength];
            Sequence = 0;
        }

        /// <summary>Sets message data.</summary>
        /// <param name="sequenceNumber">Sequence number.</param>
        public void SetData(short sequenceNumber)
        {
            Buffer[0] = Convert.ToByte(sequenceNumber % 256);
            DateTime timeStamp = ConsistentClock.Now;
            Buffer[1] = Convert.ToByte(timeStamp.Hour);
            Buffer[2] = Convert.ToByte(timeStamp.Minute);
            Buffer[3] = Convert.ToByte(timeStamp.Second);
            short milliseconds = Convert.ToInt16(timeStamp.Millisecond);
            byte[] shortBytes = BitConverter.GetBytes(milliseconds);
            Buffer[4] = shortBytes[0];
            Buffer[5] = shortBytes[1];
            SentTime = timeStamp;
            byte[] shortBytes1 = BitConverter.GetBytes(sequenceNumber);
            Buffer[6] = shortBytes1[0];
            Buffer[7] = shortBytes1[1];
            Buffer[_packetLength - 1] = Buffer[0];
            Sequence = sequenceNumber;
        }

        /// <summary>Processes message by extracting data from buffer.</summary>
        public void ProcessMessage()
        {
            // Zeroing first means a packet that fails the end-byte check or the time-range check
            // leaves Sequence at 0, which ClockSynchronizer ignores.
            Sequence = 0;
            if (Buffer[0] == Buffer[_packetLength - 1])
            {
                short milliseconds = BitConverter.ToInt16(new[] { Buffer[4], Buffer[5] }, 0);
                if (Buffer[1] > 23 || Buffer[2] > 59 || Buffer[3] > 59 || milliseconds < 0 || milliseconds > 999)
                {
                    return;
                }
                byte[] sequenceBytes = new byte[2];
                sequenceBytes[0] = Buffer[6];
                sequenceBytes[1] = Buffer[7];
                Sequence = BitConverter.ToInt16(sequenceBytes, 0);
                DateTime timeStamp = ConsistentClock.Now;
                ReceivedTime = timeStamp;
                // SentTime takes the receiver's date, so only the time of day comes from the
                // packet.
                SentTime = new DateTime(ReceivedTime.Year, ReceivedTime.Month, ReceivedTime.Day, Buffer[1], Buffer[2], Buffer[3], milliseconds);
            }
        }

        /// <summary>Gets delay value in milliseconds.</summary>
        public int DelayMilliseconds
        {
            // For example, sent at 10:00:00.100 and received at 10:00:00.135 gives 35.
            get { return Convert.ToInt32((ReceivedTime - SentTime).TotalMilliseconds); }
        }
    }
}

/*
 * Frames gateway messages on a stream as a sequence of length-prefixed sections, each a four-byte
 * Int32 length in host byte order followed by that many bytes. A message holds the command text,
 * the XML payload, a four-byte count of binary rows followed by that many sections, and the
 * verification text, with all text in UTF-8. ReceiveMessage reads these parts in that order
 * through ReadSection, which relies on ReadExpectedData to loop over partial socket reads.
 * SendMessage writes the same order, so both ends must stay in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using SYLELIN.Utility.Logging;

namespace Sylelin.Networking.Gateway
{
    /// <summary>
    ///   - Used for transmission/reception data to/from the Sylelin.DicomAPI instance.
    ///   - Overview is the following:
    ///     Send(for the request):
    ///        - Command (string)
    ///        - XML data (string)
    ///        - Binary data, number of sections(int), and sections themselves (byte[][])
    ///        - Verification hash, text data
    ///     Receive(for the response):
    ///        - XML data (string)
    ///        - Binary data, the same as above
    ///                  
    /// </summary>
    public class DicomGatewayProtocol
    {
        /// <summary>
        /// Caps the size of the reusable read buffer, so a large section is copied in pieces of at
        /// most 81920 bytes rather than through one buffer of the declared size allocated up front.
        /// </summary>
        private const int ReadChunkSize = 81920;

        private NetworkStream _networkStream;
        /// <summary>
        /// Strict UTF-8: no byte-order mark when encoding, and decoding invalid bytes throws
        /// instead of inserting replacement characters.
        /// </summary>
        private UTF8Encoding _theEncoder;

        public DicomGatewayProtocol(NetworkStream theStream)
        {
            _networkStream = theStream;
            _theEncoder = new UTF8Encoding(false, true);
        }

        /// <summary>
        /// A stream that ends before any command bytes counts as a normal disconnect and returns
        /// false, while an end after the command throws, since the message would be half read. If
        /// the verification section is missing or fails to decode, the error is logged,
        /// verificationInfo stays empty and true is still returned.
        /// </summary>
        public bool ReceiveMessage(out string command, out byte[] xmlData, out byte[][] binData, out string verificationInfo)
        {
            command = null;
            xmlData = null;
            binData = null;
            verificationInfo = string.Empty;
            byte[] section = ReadSection();
            if (section == null)
            {
                Logger.Log.Debug("Sockets disconnection encountered while reading command data.");
                return false;
            }

            command = _theEncoder.GetString(section);
            byte[] buffer = ReadSection();
            if (buffer == null)
            {
                string message = "Sockets disconnected while reading the XML data.";
                Logger.Log.Error(message);
                throw new System.Exception(message);
            }
            xmlData = buffer;

            // Throws on a disconnect or a negative row count, and leaves binData null when the
            // count is zero.
            ReadBinaryData(out binData);
            try
            {
                byte[] verData = ReadSection();
                verificationInfo = _theEncoder.GetString(verData);
            }
            catch
            {
                Logger.Log.Error("Error encountered while reading verification data.");
            }
            return true;
        }

        /// <summary>
        /// Returns the same result as the byte overload, with the XML section decoded as strict
        /// UTF-8.
        /// </summary>
        public bool ReceiveMessage(out string command, out string xmlData, out byte[][] binData, out string verificationInfo)
        {
            xmlData = null;
            byte[] dataAsBytes;
            var res = ReceiveMessage(out command, out dataAsBytes, out binData, out verificationInfo);
            if (res)
            {
                xmlData = _theEncoder.GetString(dataAsBytes);
                return true;
            }

            return false;
        }

        //========Help functions Begin
        private void ReadBinaryData(out byte[][] result)
        {
            int count = 0;
            result = null;

            // Read out number of "rows" of the binary data
            byte[] buffer = new byte[4];
            // A zero return means the stream ended before any byte of the row count arrived.
            int res = ReadExpectedData(buffer, 4);

            if (res == 0)
            {
                string message = string.Format("Sockets disconnected while reading binary data (4 bytes of number of rows): count = {0}", res);
                Logger.Log.Error(message);
                throw new System.Exception(message);
            }

            // BitConverter uses the machine's byte order, matching the GetBytes calls in
            // SendMessage when both ends share it; on a little-endian host the bytes 03 00 00 00
            // give 3 rows.
            count = BitConverter.ToInt32(buffer, 0);

            if (count < 0)
            {
                string message = string.Format("Invalid number of binary data rows: {0}", count);
                Logger.Log.Error(message);
                throw new System.Exception(message);
            }

            if (count == 0)
            {
                return;
            }

            List<byte[]> rows = new List<byte[]>();
            for (int i = 0; i < count; i++)
            {
                byte[] section = ReadSection();
                if (section == null)
                {
                    string message = string.Format("Sockets disconnected while reading binary data row {0} of {1}", i, count);
                    Logger.Log.Error(message);
                    throw new System.Exception(message);
                }
                rows.Add(section);
            }
            result = rows.ToArray();
        }

        /// <summary>
        /// Returns null only when the stream ends before the length header arrives, and an empty
        /// array for a declared length of zero, so callers can tell a closed connection from an
        /// empty field.
        /// </summary>
        private byte[] ReadSection()
        {
            int sectionSize;

            byte[] buffer = new byte[4];
            int res = ReadExpectedData(buffer, 4);
            if (res == 0)
            {
                return null;
            }

            sectionSize = BitConverter.ToInt32(buffer, 0);
            if (sectionSize < 0)
            {
                string message = string.Format("Invalid section size: {0}", sectionSize);
                Logger.Log.Error(message);
                throw new System.Exception(message);
            }

            if (sectionSize == 0)
            {
                return new byte[0];
            }

            // For example, a declared size of 200000 uses an 81920-byte chunk and reads 81920,
            // 81920 and then 36160 bytes, reusing the chunk each time while the MemoryStream
            // collects the result.
            byte[] chunk = new byte[Math.Min(sectionSize, ReadChunkSize)];
            using (MemoryStream data = new MemoryStream(chunk.Length))
            {
                int remaining = sectionSize;
                while (remaining > 0)
                {
                    int toRead = Math.Min(remaining, chunk.Length);
                    int bytes = ReadExpectedData(chunk, toRead);
                    data.Write(chunk, 0, bytes);
                    remaining -= bytes;
                    // A short read means the stream ended, so the loop stops and the length check
                    // below turns that into an exception.
                    if (bytes != toRead)
                    {
                        break;
                    }
                }

                res = (int)data.Length;
                if (res != sectionSize)
                {
                    string message = string.Format("Unexpected end of stream: {0} bytes out of {1} had been read", res, sectionSize);
                    Logger.Log.Error(message);
                    throw new System.Exception(message);
                }
                return data.ToArray();
            }
        }

        /// <summary>
        /// NetworkStream.Read may return fewer bytes than requested, so this keeps reading until
        /// dataSize bytes arrive. A zero return means the remote side closed, and the partial total
        /// is returned.
        /// </summary>
        private int ReadExpectedData(byte[] buffer, int dataSize)
        {
            int total = 0;

            while (total < dataSize)
            {
                int bytes = _networkStream.Read(buffer, total, dataSize - total);
                if (bytes == 0)
                {
                    break;
                }
                total = total + bytes;
            }
            return total;
        }

        //=========Help functions End

        //=========Seviceces Begin
        public void SendMessage(string command, string xmlData, byte[][] binData, string verificationInfo)
        {
            // The overloads without a stream parameter write to the stream given to the
            // constructor.
            SendMessage(_networkStream, command, xmlData, binData, verificationInfo);
        }

        public void SendMessage(string command, byte[] xmlData, byte[][] binData, string verificationInfo)
        {
            SendMessage(_networkStream, command, xmlData, binData, verificationInfo);
        }

        /// <summary>
        /// A null command, XML payload or verification text is sent as a zero-length section and a
        /// null binData as a zero row count, so the receiver always finds every section in the
        /// expected order.
        /// </summary>
        public void SendMessage(Stream stream, string command, byte[] xmlData, byte[][] binData, string verificationInfo)
        {
            if (command == null)
            {
                command = string.Empty;
            }

            byte[] commandData = _theEncoder.GetBytes(command);
            // The length prefix is the UTF-8 byte count, not the character count; for example, "é"
            // takes two bytes.
            stream.Write(BitConverter.GetBytes(commandData.Length), 0, 4);
            stream.Write(commandData, 0, commandData.Length); // Might be 0 length if command is nul/empty.

            if (xmlData == null)
            {
                xmlData = new byte[0];
            }

            stream.Write(BitConverter.GetBytes(xmlData.Length), 0, 4);
            stream.Write(xmlData, 0, xmlData.Length);// Might be 0 length if data is nul/empty.

            // send binary data if requested.
            int binaryRowCount = 0;
            if (binData != null)
            {
                binaryRowCount = binData.Length;
            }
            stream.Write(BitConverter.GetBytes(binaryRowCount), 0, 4); // 0 is a valid count.(request/response has no images)

            // Each row gets its own length header, which matches the ReadSection call made per row
            // on the receiving side.
            for (int i = 0; i < binaryRowCount; i++)
            {
                stream.Write(BitConverter.GetBytes(binData[i].Length), 0, 4);
                stream.Write(binData[i], 0, binData[i].Length);
            }
            if (verificationInfo == null)
            {
                verificationInfo = string.Empty;
            }
            byte[] verBuffer = _theEncoder.GetBytes(verificationInfo);
            stream.Write(BitConverter.GetBytes(verBuffer.Length), 0, 4);
            stream.Write(verBuffer, 0, verBuffer.Length);
        }

        /// <summary>
        /// A null XML string becomes an empty section. The stream parameter lets a caller write the
        /// same framing to any stream, not only the connected socket.
        /// </summary>
        public void SendMessage(Stream stream, string command, string xmlData, byte[][] binData, string verificationInfo)
        {
            byte[] xmlAsBytes = null;
            if (xmlData == null)
            {
                xmlAsBytes = new byte[0];
            }
            else
            {
                xmlAsBytes = _theEncoder.GetBytes(xmlData);
            }

            SendMessage(stream, command, xmlAsBytes, binData, verificationInfo);
        }

        //============Servicec End
    }
}

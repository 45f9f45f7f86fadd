// Stand-in for the DICOM upper layer of the Java NIM engine (outside): A-ASSOCIATE-RQ with one
// presentation context per abstract/transfer syntax pair, then A-RELEASE. Errors carry the
// java.net exception names that the NIM reports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace JniLUStandIn
{
	public static class DicomAssociation
	{
		private const string ApplicationContext = "1.2.840.10008.3.1.1.1";
		private const string ImplementationClassUid = "1.2.826.0.1.3680043.9.7433.1.1";
		private static readonly string[] Results = { "acceptance", "user rejection", "no reason", "abstract syntax not supported", "transfer syntaxes not supported" };

		public static List<KeyValuePair<string, List<string>>> Verify(string host, int port, string callingAe, string calledAe,
			string[] abstractSyntaxes, string[] transferSyntaxes, int timeoutMs)
		{
			var contexts = abstractSyntaxes.SelectMany(a => transferSyntaxes.Select(t => new[] { a, t })).ToArray();
			using (var client = new TcpClient())
			{
				try
				{
					if (!client.ConnectAsync(host, port).Wait(timeoutMs))
						throw new IOException("java.net.SocketTimeoutException: connect timed out");
				}
				catch (AggregateException ex)
				{
					var se = ex.InnerException as SocketException;
					if (se != null && se.SocketErrorCode == SocketError.HostNotFound)
						throw new IOException("java.net.UnknownHostException: " + host);
					throw new IOException("java.net.ConnectException: " + ex.InnerException.Message + " (" + host + ":" + port + ")");
				}
				client.ReceiveTimeout = client.SendTimeout = timeoutMs;
				Stream s = client.GetStream();
				byte[] rq = AssociateRq(callingAe, calledAe, contexts);
				s.Write(rq, 0, rq.Length);
				byte type;
				byte[] pdu = ReadPdu(s, out type);
				if (type == 3)
					throw new IOException(string.Format("A-ASSOCIATE-RJ: result {0}, source {1}, reason {2}", pdu[1], pdu[2], pdu[3]));
				if (type != 2)
					throw new IOException("Unexpected PDU type " + type + " in answer to A-ASSOCIATE-RQ");

				var accepted = new List<KeyValuePair<string, List<string>>>();
				var refused = new SortedSet<string>();
				for (int i = 68; i + 4 <= pdu.Length; i += 4 + Len16(pdu, i + 2))
				{
					// Presentation context AC item: id, result (0 = acceptance), transfer syntax sub-item
					if (pdu[i] == 0x21 && pdu[i + 6] != 0)
						refused.Add(pdu[i + 6] < Results.Length ? Results[pdu[i + 6]] : "result " + pdu[i + 6]);
					if (pdu[i] != 0x21 || pdu[i + 6] != 0)
						continue;
					string[] pc = contexts[(pdu[i + 4] - 1) / 2];
					string ts = Encoding.ASCII.GetString(pdu, i + 12, Len16(pdu, i + 10)).TrimEnd('\0', ' ');
					var entry = accepted.FirstOrDefault(e => e.Key == pc[0]);
					if (entry.Key == null)
						accepted.Add(entry = new KeyValuePair<string, List<string>>(pc[0], new List<string>()));
					entry.Value.Add(ts);
				}
				s.Write(new byte[] { 5, 0, 0, 0, 0, 4, 0, 0, 0, 0 }, 0, 10);
				try { ReadPdu(s, out type); } catch (IOException) { }
				if (accepted.Count == 0)
					throw new IOException("A-ASSOCIATE-AC: no presentation context accepted (" + string.Join(", ", refused) + ")");
				return accepted;
			}
		}

		private static int Len16(byte[] b, int i) { return b[i] << 8 | b[i + 1]; }

		private static byte[] ReadPdu(Stream s, out byte type)
		{
			byte[] head = ReadFully(s, 6);
			type = head[0];
			return ReadFully(s, head[2] << 24 | head[3] << 16 | head[4] << 8 | head[5]);
		}

		private static byte[] ReadFully(Stream s, int n)
		{
			byte[] b = new byte[n];
			for (int got = 0, r; got < n; got += r)
				if ((r = s.Read(b, got, n - got)) == 0)
					throw new IOException("java.net.SocketException: Connection closed by the partner");
			return b;
		}

		private static byte[] AssociateRq(string callingAe, string calledAe, string[][] contexts)
		{
			var body = new MemoryStream();
			body.Write(new byte[] { 0, 1, 0, 0 }, 0, 4);
			body.Write(Ae(calledAe), 0, 16);
			body.Write(Ae(callingAe), 0, 16);
			body.Write(new byte[32], 0, 32);
			Item(body, 0x10, Uid(ApplicationContext));
			for (int i = 0; i < contexts.Length; i++)
			{
				var pc = new MemoryStream();
				pc.Write(new byte[] { (byte)(2 * i + 1), 0, 0, 0 }, 0, 4);
				Item(pc, 0x30, Uid(contexts[i][0]));
				Item(pc, 0x40, Uid(contexts[i][1]));
				Item(body, 0x20, pc.ToArray());
			}
			var user = new MemoryStream();
			Item(user, 0x51, new byte[] { 0, 0, 0x40, 0 });
			Item(user, 0x52, Uid(ImplementationClassUid));
			Item(body, 0x50, user.ToArray());
			byte[] b = body.ToArray();
			var pdu = new MemoryStream();
			pdu.Write(new byte[] { 1, 0, (byte)(b.Length >> 24), (byte)(b.Length >> 16), (byte)(b.Length >> 8), (byte)b.Length }, 0, 6);
			pdu.Write(b, 0, b.Length);
			return pdu.ToArray();
		}

		private static void Item(Stream s, byte type, byte[] value)
		{
			s.Write(new byte[] { type, 0, (byte)(value.Length >> 8), (byte)value.Length }, 0, 4);
			s.Write(value, 0, value.Length);
		}

		private static byte[] Uid(string uid) { return Encoding.ASCII.GetBytes(uid); }

		private static byte[] Ae(string ae) { return Encoding.ASCII.GetBytes((ae ?? "").PadRight(16).Substring(0, 16)); }
	}
}

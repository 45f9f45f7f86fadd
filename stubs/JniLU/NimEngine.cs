// Stand-in for the Java NIM DICOM engine (outside). It reads the NIM config file named by the VM
// argument -Dnim.config=, answers a VERIFICATION request by opening a DICOM association to each
// configured partner, and answers any other request with the response header built from the
// request and its binary sections handed back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;

namespace JniLUStandIn
{
	public class NimResult
	{
		public string Xml = "", ErrorMessage = "", BinaryDataSubdirectory = "";
		public int ErrorCode;
		public byte[][] BinaryData = new byte[0][];
		public IntPtr NativeXml, NativeError, NativeSubdir;
		public IntPtr[] NativeRows;

		// Copies strings (UTF-16) and rows to unmanaged memory, as the native result does.
		public NimResult ToNative()
		{
			NativeXml = Marshal.StringToHGlobalUni(Xml);
			NativeError = Marshal.StringToHGlobalUni(ErrorMessage);
			NativeSubdir = Marshal.StringToHGlobalUni(BinaryDataSubdirectory);
			NativeRows = BinaryData.Select(row =>
			{
				IntPtr mem = Marshal.AllocHGlobal(Math.Max(row.Length, 1));
				Marshal.Copy(row, 0, mem, row.Length);
				return mem;
			}).ToArray();
			return this;
		}

		public void Free()
		{
			foreach (IntPtr mem in NativeRows.Concat(new[] { NativeXml, NativeError, NativeSubdir }))
				Marshal.FreeHGlobal(mem);
		}
	}

	public class NimEngine
	{
		public static readonly XNamespace Nim = "http://www.dranovel.zenlelio.com/nim";
		public static readonly XNamespace Msg = "http://www.dranovel.zenlelio.com/sylelin-xml/Message";
		public static readonly XNamespace Sio = "http://www.dranovel.zenlelio.com/sylelin-xml/StandardInformationObject";
		public const string VerificationCommand = "VERIFICATION";

		// Config section, service tag of the response, SOP classes proposed for it.
		private static readonly string[][] Services =
		{
			new[] { "MWL", "MWL", "1.2.840.10008.5.1.4.31" },
			new[] { "Storage", "Storage", "1.2.840.10008.5.1.4.1.1.66", "1.2.840.10008.5.1.4.1.1.77.1.5.1", "1.2.840.10008.5.1.4.1.1.77.1.5.4", "1.2.840.10008.5.1.4.1.1.104.1", "1.2.840.10008.5.1.4.1.1.7.4" },
			new[] { "StorageCommitment", "StorageCommitment", "1.2.840.10008.1.20.1" },
			new[] { "Query", "Query", "1.2.840.10008.5.1.4.1.2.2.1" },
			new[] { "Retrieve", "Retrieve", "1.2.840.10008.5.1.4.1.2.2.2" },
			new[] { "PPSManager", "PPS-Manager", "1.2.840.10008.3.1.2.3.3", "1.2.840.10008.3.1.2.3.4", "1.2.840.10008.3.1.2.3.5" },
		};

		public static readonly string[] TransferSyntaxes =
		{
			"1.2.840.10008.1.2", "1.2.840.10008.1.2.1", "1.2.840.10008.1.2.4.50", "1.2.840.10008.1.2.4.91",
			"1.2.840.10008.1.2.4.90", "1.2.840.10008.1.2.4.100", "1.2.840.10008.1.2.5",
		};

		private readonly string _configPath;
		private XElement _config;
		private int _messageId;

		public NimEngine(string javaHome, string[] vmArgs)
		{
			_configPath = vmArgs.Where(a => a.StartsWith("-Dnim.config=")).Select(a => a.Substring(13)).LastOrDefault();
		}

		public bool Init()
		{
			try
			{
				_config = XDocument.Load(_configPath).Root;
				return true;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("NIM stand-in: cannot load {0}: {1}", _configPath, ex.Message);
				_config = null;
				return false;
			}
		}

		public bool Shutdown()
		{
			_config = null;
			return true;
		}

		public NimResult Execute(string request, byte[][] data)
		{
			if (_config == null)
				return new NimResult { ErrorCode = -1, ErrorMessage = "java.lang.IllegalStateException: NIM is not initialized" };
			XElement req;
			try
			{
				req = XElement.Parse(request);
			}
			catch (Exception ex)
			{
				return new NimResult { ErrorCode = -1, ErrorMessage = "java.lang.IllegalArgumentException: invalid SYLELIN-XML request: " + ex.Message };
			}
			XElement command = req.Element(Msg + "Request")?.Element(Msg + "Command");
			string name = (string)command?.Element(Msg + "sylelin_command") ?? "";
			XElement response = new XElement(Msg + "SYLELIN-XML",
				new XAttribute(XNamespace.Xmlns + "msg", Msg), new XAttribute(XNamespace.Xmlns + "sio", Sio),
				new XElement(Msg + "Header", new XElement(Msg + "sylelin_xml_version", (string)req.Element(Msg + "Header")?.Element(Msg + "sylelin_xml_version") ?? "")),
				new XElement(Msg + "Response", new XElement(Msg + "Command",
					new XElement(Msg + "sylelin_command", name),
					new XElement(Msg + "message_id", Interlocked.Increment(ref _messageId)),
					new XElement(Msg + "message_id_being_responded_to", (string)command?.Element(Msg + "message_id") ?? "0"),
					new XElement(Msg + "status", 0), new XElement(Msg + "error_comment"),
					new XElement(Msg + "dicom_status", 0), new XElement(Msg + "dicom_comment"))));
			if (name != VerificationCommand)
				return new NimResult { Xml = response.ToString(SaveOptions.DisableFormatting), BinaryData = data };

			response.Element(Msg + "Response").Add(new XElement(Msg + "Data", new XElement(Sio + "verification_response_sequence", Verify())));
			return new NimResult { Xml = response.ToString(SaveOptions.DisableFormatting) };
		}

		private string Value(params string[] path)
		{
			XElement e = _config;
			foreach (string step in path)
				e = e?.Element(Nim + step);
			return e == null ? "" : e.Value.Trim();
		}

		// One association per service; the result lists what the partner accepted, an item without any carries the reason.
		private IEnumerable<XElement> Verify()
		{
			int timeout;
			if (!int.TryParse(Value("NIM", "network-timeout"), out timeout) || timeout <= 0)
				timeout = 10000;
			foreach (string[] service in Services)
			{
				string aet = Value("DICOM", service[0], "AE"), ip = Value("DICOM", service[0], "IP");
				int port;
				XElement item = new XElement(Sio + "item", new XElement(Sio + "partner_aet", aet), new XElement(Sio + "service", service[1]));
				try
				{
					if (ip.Length == 0 || !int.TryParse(Value("DICOM", service[0], "Port"), out port))
						throw new ArgumentException("java.lang.IllegalArgumentException: no IP address or port configured for " + service[1]);
					var accepted = DicomAssociation.Verify(ip, port, Value("DICOM", "NIM", "AE"), aet, service.Skip(2).ToArray(), TransferSyntaxes, timeout);
					item.Add(new XElement(Sio + "result_sequence", accepted.Select(a => new XElement(Sio + "item",
						new XElement(Sio + "abstract_syntax", a.Key),
						new XElement(Sio + "transfer_syntax_sequence", a.Value.Select(ts => new XElement(Sio + "item", new XElement(Sio + "transfer_syntax", ts))))))));
				}
				catch (Exception ex)
				{
					item.Add(new XElement(Sio + "error_message", ex.Message));
				}
				yield return item;
			}
		}
	}
}

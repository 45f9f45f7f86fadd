// Stand-in for Apple's Bonjour .NET API (dnssd.NET, namespace Apple.DNSSD) and the mDNSResponder daemon behind it.
// Registrations are kept as files in one folder (APPLE_DNSSD_DIR, default <temp>/Apple.DNSSD), so every process on
// this machine sees them; a registration whose process has ended is ignored and removed. Every service is on this
// machine: a host that is an IPv4 address (127.x) has that address as its A record, any other host 127.0.0.1.
// Register, Resolve and QueryRecord answer on the caller's thread; a browse polls the folder on its own thread and
// reports services that come (flag Add) and go (no flag).
namespace Apple.DNSSD
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;

    public static class DNSService
    {
        private const string Domain = "local.";

        public delegate void RegisterReply(ServiceRef sdRef, ServiceFlags flags, ErrorCode errorCode, string name, string regtype, string domain);

        public delegate void BrowseReply(ServiceRef sdRef, ServiceFlags flags, int interfaceIndex, ErrorCode errorCode, string serviceName, string regtype, string replyDomain);

        public delegate void ResolveReply(ServiceRef sdRef, ServiceFlags flags, int interfaceIndex, ErrorCode errorCode, string fullName, string hostName, int port, byte[] txtRecord);

        public delegate void QueryRecordReply(ServiceRef sdRef, ServiceFlags flags, int interfaceIndex, ErrorCode errorCode, string fullName, int rrtype, int rrclass, byte[] rdata, int ttl);

        private static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("APPLE_DNSSD_DIR");
                folder = string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "Apple.DNSSD") : folder;
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        private static string LocalHostName
        {
            get { return Dns.GetHostName() + "." + Domain; }
        }

        /// <summary>
        /// flags and interfaceIndex are ignored here, so a flag such as NoAutoRename does not stop
        /// the renaming below, unlike mDNSResponder, which honours it.
        /// </summary>
        public static ServiceRef Register(ServiceFlags flags, int interfaceIndex, string name, string regtype, string domain, string host, int port, byte[] txtRecord, RegisterReply callback)
        {
            if (string.IsNullOrEmpty(regtype) || port < 0 || port > 65535)
            {
                throw new DNSServiceException((int)ErrorCode.BadParam);
            }

            regtype = Normalize(regtype);
            name = string.IsNullOrEmpty(name) ? Dns.GetHostName() : name;
            var file = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".reg");
            lock (typeof(DNSService))
            {
                // like mDNSResponder, rename on a conflict: "name (2)", "name (3)", ...
                var taken = Live().Where(r => r.RegType == regtype).Select(r => r.Name).ToList();
                var unique = name;
                for (var i = 2; taken.Contains(unique); i++)
                {
                    unique = name + " (" + i + ")";
                }

                var record = new Registration { Pid = Process.GetCurrentProcess().Id, Name = unique, RegType = regtype, Host = string.IsNullOrEmpty(host) ? LocalHostName : host, Port = port, Txt = txtRecord ?? new byte[0] };
                File.WriteAllLines(file + ".tmp", record.ToLines());
                File.Move(file + ".tmp", file);
                name = unique;
            }

            var sdRef = new ServiceRef(() => File.Delete(file));
            callback(sdRef, 0, ErrorCode.NoError, name, regtype + ".", domain ?? Domain);
            return sdRef;
        }

        /// <summary>
        /// domain and flags are ignored and every service is reported in local., while the real
        /// browse searches the domain it is given.
        /// </summary>
        public static ServiceRef Browse(ServiceFlags flags, int interfaceIndex, string regtype, string domain, BrowseReply callback)
        {
            regtype = Normalize(regtype);
            var stopped = new ManualResetEvent(false);
            var sdRef = new ServiceRef(() => stopped.Set());
            var thread = new Thread(() =>
            {
                var seen = new HashSet<string>();
                do
                {
                    var now = new HashSet<string>(Live().Where(r => r.RegType == regtype).Select(r => r.Name));
                    foreach (var name in now.Except(seen))
                    {
                        callback(sdRef, ServiceFlags.Add, interfaceIndex, ErrorCode.NoError, name, regtype + ".", Domain);
                    }

                    foreach (var name in seen.Except(now))
                    {
                        callback(sdRef, 0, interfaceIndex, ErrorCode.NoError, name, regtype + ".", Domain);
                    }

                    seen = now;
                }
                while (!stopped.WaitOne(250));
            });
            thread.IsBackground = true;
            thread.Start();
            return sdRef;
        }

        public static ServiceRef Resolve(ServiceFlags flags, int interfaceIndex, string name, string regtype, string domain, ResolveReply callback)
        {
            regtype = Normalize(regtype);
            var sdRef = new ServiceRef(null);
            var record = Live().FirstOrDefault(r => r.RegType == regtype && r.Name == name);
            // Only spaces are escaped here; a dot or backslash in the name is left as it is, while
            // mDNSResponder escapes those as well.
            var fullName = name.Replace(" ", "\\032") + "." + regtype + "." + Domain;
            if (record == null)
            {
                callback(sdRef, 0, interfaceIndex, ErrorCode.NoSuchName, fullName, null, 0, null);
            }
            else
            {
                callback(sdRef, 0, interfaceIndex, ErrorCode.NoError, fullName, record.Host, record.Port, record.Txt);
            }

            return sdRef;
        }

        /// <summary>
        /// This stub answers only A records for hosts named by a live registration, with a fixed
        /// TTL of 120, and every other query gets NoSuchRecord at once. mDNSResponder instead
        /// queries multicast DNS for any record type and class and takes the TTL from the record.
        /// </summary>
        public static ServiceRef QueryRecord(ServiceFlags flags, int interfaceIndex, string fullName, int rrtype, int rrclass, QueryRecordReply callback)
        {
            const int TypeA = 1;
            var sdRef = new ServiceRef(null);
            var known = Live().Any(r => string.Equals(r.Host, fullName, StringComparison.OrdinalIgnoreCase));
            IPAddress address;
            if (rrtype == TypeA && known)
            {
                if (!IPAddress.TryParse(fullName, out address) || address.GetAddressBytes().Length != 4)
                {
                    address = IPAddress.Loopback;
                }

                callback(sdRef, 0, interfaceIndex, ErrorCode.NoError, fullName, rrtype, rrclass, address.GetAddressBytes(), 120);
            }
            else
            {
                callback(sdRef, 0, interfaceIndex, ErrorCode.NoSuchRecord, fullName, rrtype, rrclass, null, 0);
            }

            return sdRef;
        }

        private static string Normalize(string regtype)
        {
            return regtype.TrimEnd('.');
        }

        private static List<Registration> Live()
        {
            var result = new List<Registration>();
            foreach (var file in Directory.GetFiles(Folder, "*.reg"))
            {
                try
                {
                    var record = Registration.FromLines(File.ReadAllLines(file));
                    if (IsAlive(record.Pid))
                    {
                        result.Add(record);
                    }
                    else
                    {
                        File.Delete(file);
                    }
                }
                catch (Exception)
                {
                    // removed while being read, or not a registration
                }
            }

            return result;
        }

        private static bool IsAlive(int pid)
        {
            try
            {
                return !Process.GetProcessById(pid).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private class Registration
        {
            public int Pid;
            public string Name;
            public string RegType;
            public string Host;
            public int Port;
            public byte[] Txt;

            public static Registration FromLines(string[] lines)
            {
                return new Registration { Pid = int.Parse(lines[0]), Name = lines[1], RegType = lines[2], Host = lines[3], Port = int.Parse(lines[4]), Txt = Convert.FromBase64String(lines[5]) };
            }

            public string[] ToLines()
            {
                return new[] { Pid.ToString(), Name, RegType, Host, Port.ToString(), Convert.ToBase64String(Txt) };
            }
        }
    }
}

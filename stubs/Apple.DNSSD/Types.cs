// Stand-in for Apple's Bonjour .NET API (dnssd.NET, namespace Apple.DNSSD): the service handle, flags, error codes,
// exception and TXT record types that its callers use.
namespace Apple.DNSSD
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    [Flags]
    public enum ServiceFlags
    {
        Add = 0x2,
    }

    public enum ErrorCode
    {
        NoError = 0,
        NoSuchName = -65538,
        BadParam = -65540,
        NoSuchRecord = -65554,
    }

    /// <summary>Handle of a registration, browse, resolve or query; Dispose ends it.</summary>
    public class ServiceRef : IDisposable
    {
        private Action onDispose;

        internal ServiceRef(Action onDispose)
        {
            this.onDispose = onDispose;
        }

        public void Dispose()
        {
            var action = System.Threading.Interlocked.Exchange(ref this.onDispose, null);
            if (action != null)
            {
                action();
            }
        }
    }

    public class DNSServiceException : Exception
    {
        public int err;

        public DNSServiceException(int err)
            : base("DNS-SD error " + err)
        {
            this.err = err;
        }
    }

    /// <summary>A DNS TXT record: length-prefixed "key=value" strings (RFC 6763).</summary>
    public class TextRecord
    {
        private readonly List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

        public void SetValue(string key, string value)
        {
            this.items.RemoveAll(i => i.Key == key);
            this.items.Add(new KeyValuePair<string, string>(key, value));
        }

        public byte[] GetBytes()
        {
            var stream = new MemoryStream();
            foreach (var item in this.items)
            {
                var bytes = Encoding.UTF8.GetBytes(item.Value == null ? item.Key : item.Key + "=" + item.Value);
                if (bytes.Length > 255)
                {
                    throw new DNSServiceException((int)ErrorCode.BadParam);
                }

                stream.WriteByte((byte)bytes.Length);
                stream.Write(bytes, 0, bytes.Length);
            }

            return stream.ToArray();
        }
    }
}

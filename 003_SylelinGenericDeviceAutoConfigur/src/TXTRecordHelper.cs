namespace Sylelin.GenericDevice.AutoConfiguration
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Apple.DNSSD;

    /// <summary>Converts DNS-SD TXT records (length-prefixed "key=value" strings, RFC 6763) to and from dictionaries.</summary>
    public static class TXTRecordHelper
    {
        private const int MaxItemLength = 255;

        /// <summary>Builds a TXT record, or returns null when there is no dictionary or an item cannot be written.</summary>
        public static TextRecord TryConvert(Dictionary<string, string> txtRecord)
        {
            if (txtRecord == null)
            {
                return null;
            }

            var result = new TextRecord();
            foreach (var item in txtRecord)
            {
                if (string.IsNullOrEmpty(item.Key) || item.Key.Contains('=')
                    || Encoding.UTF8.GetByteCount(item.Key + "=" + item.Value) > MaxItemLength)
                {
                    return null;
                }

                result.SetValue(item.Key, item.Value);
            }

            return result;
        }

        /// <summary>Reads a TXT record; an item without '=' gets a null value, a repeated key keeps its first value.</summary>
        public static IDictionary<string, string> Convert(byte[] txtRecord)
        {
            var result = new Dictionary<string, string>();
            var index = 0;
            while (txtRecord != null && index < txtRecord.Length && index + txtRecord[index] < txtRecord.Length)
            {
                var item = Encoding.UTF8.GetString(txtRecord, index + 1, txtRecord[index]);
                index += txtRecord[index] + 1;
                var separator = item.IndexOf('=');
                var key = separator < 0 ? item : item.Substring(0, separator);
                if (key.Length > 0 && !result.ContainsKey(key))
                {
                    result[key] = separator < 0 ? null : item.Substring(separator + 1);
                }
            }

            return result;
        }

        public static string ToString(byte[] txtRecord)
        {
            return ToString(Convert(txtRecord));
        }

        public static string ToString(IDictionary<string, string> txtRecord)
        {
            if (txtRecord == null)
            {
                return "<null>";
            }

            return string.Join("\n", txtRecord.Select(item => "  " + item.Key + "=" + item.Value));
        }
    }
}

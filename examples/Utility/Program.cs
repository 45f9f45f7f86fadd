/*
 * Writes to the application and audit logs, round-trips a settings object through an XML file, and
 * runs an encode and then a decode over one byte array.
 */
using System;
using System.IO;
using SYLELIN.Utility;
using SYLELIN.Utility.Logging;

namespace Utility.Example
{
    public class Settings
    {
        public string Device = "OCT";
        public int Port = 51000;
    }

    static class Program
    {
        static void Main()
        {
            Logger.Log.Info("Utility example started");
            Logger.AuditLog.Info("Utility example audit entry");
            Console.WriteLine("Logs: " + Path.Combine(Paths.CommonAppDataPath, "Logs"));

            string file = Path.Combine(Path.GetTempPath(), "utility-example.xml");
            // The saved Port of 104 differs from the default of 51000 in a fresh Settings, so the
            // line printed after Load shows whether the value came from the file.
            Xml.Save(file, new Settings { Port = 104 });
            var settings = new Settings();
            Xml.Load(file, ref settings);
            Console.WriteLine("Loaded {0}:{1} from {2}", settings.Device, settings.Port, file);

            byte[] data = { 1, 2, 3, 4, 5, 6, 7, 8 };
            // Encode and Decode return nothing here; the same array is passed to both and printed
            // after each call.
            CirrusDecoder.Encode(data);
            Console.WriteLine("Encoded: " + BitConverter.ToString(data));
            CirrusDecoder.Decode(data);
            Console.WriteLine("Decoded: " + BitConverter.ToString(data));
        }
    }
}

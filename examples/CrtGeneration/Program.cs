/*
 * Command-line example that writes a CRT XML file from a file list, then checks file presence and
 * integrity, collecting all messages in one log.
 */
using System;
using System.IO;
using SYLELIN.Common.CrtGeneration;

namespace CrtGeneration.Example
{
    static class Program
    {
        // Usage: CrtGeneration.Example.exe <file list xml> <crt xml to write>
        static void Main(string[] args)
        {
            var log = new StringWriter();
            IntegrityCheck.GenerateCrtXml(Path.GetFullPath(args[0]), Path.GetFullPath(args[1]), log);
            // Presence is checked against the folder of the CRT file just written.
            bool present = IntegrityCheck.VerifyFilePresence(Path.GetFullPath(args[0]), Path.GetDirectoryName(Path.GetFullPath(args[1])), log);
            bool intact = IntegrityCheck.VerifyFileIntegrity(Path.GetFullPath(args[1]), log);
            Console.Write(log);
            Console.WriteLine("Files present: {0}, integrity: {1}", present, intact);
        }
    }
}

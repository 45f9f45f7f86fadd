/*
 * Builds a temporary folder with two files and a list naming them. It then checks that a generated
 * CRT verifies, that changing a listed file or the CRT itself breaks verification, and that
 * presence checks report missing files. Each test instance gets its own folder, which Dispose
 * removes.
 */
using System;
using System.IO;
using Xunit;

namespace SYLELIN.Common.CrtGeneration.Tests
{
    public class IntegrityCheckTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps tests from sharing files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "crt-" + Guid.NewGuid().ToString("N"));
        readonly string list, crt;

        public IntegrityCheckTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "a.dll"), "first");
            File.WriteAllText(Path.Combine(dir, "b.dll"), "second");
            list = Path.Combine(dir, "list.xml");
            File.WriteAllText(list, "<files><file name=\"a.dll\"/><file name=\"b.dll\"/></files>");
            crt = Path.Combine(dir, "crt.xml");
        }

        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void GeneratedCrtVerifiesUntilAListedFileChanges()
        {
            var log = new StringWriter();
            IntegrityCheck.GenerateCrtXml(list, crt, log);
            // Generation also writes a separate checksum file beside the CRT.
            Assert.True(File.Exists(Path.Combine(dir, IntegrityCheck.CrtCrcFileName)));
            Assert.True(IntegrityCheck.VerifyFileIntegrity(crt, log));

            File.WriteAllText(Path.Combine(dir, "b.dll"), "changed");
            Assert.False(IntegrityCheck.VerifyFileIntegrity(crt, log));
        }

        [Fact]
        public void ChangedCrtFileFailsItsOwnCheck()
        {
            var log = new StringWriter();
            IntegrityCheck.GenerateCrtXml(list, crt, log);
            // One added space makes the CRT fail its own checksum.
            File.AppendAllText(crt, " ");
            Assert.False(IntegrityCheck.VerifyFileIntegrity(crt, log));
        }

        [Fact]
        public void PresenceFailsForAMissingFileAndNeedsARootedList()
        {
            var log = new StringWriter();
            Assert.True(IntegrityCheck.VerifyFilePresence(list, dir, log));
            File.Delete(Path.Combine(dir, "a.dll"));
            Assert.False(IntegrityCheck.VerifyFilePresence(list, dir, log));
            Assert.Contains("a.dll", log.ToString());
            // A relative list path raises ArgumentException.
            Assert.Throws<ArgumentException>(() => IntegrityCheck.VerifyFilePresence("list.xml", dir, log));
        }
    }
}

/*
 * Tests the general utility library. Logging must go to two separate files. XML and binary
 * serialization must round trip, and binary loading must refuse a file holding another type. The
 * tests also cover CSV loading, the application folders, the UnitTestIO dump format, running
 * command lines with timeouts, trace level filtering, screen comparison of a form and column
 * sorting in a ListView. File tests each work in a temporary folder of their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SYLELIN.Utility.Logging;
using Xunit;

namespace SYLELIN.Utility.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LogAndAuditLogWriteToTheirFiles()
        {
            // A new GUID per run means a match in the log files can only come from this run.
            string marker = Guid.NewGuid().ToString();
            Logger.Log.Info("info " + marker);
            Logger.AuditLog.Info("audit " + marker);
            // Flush waits up to 5000 ms so the appenders have written before the files are read.
            log4net.LogManager.Flush(5000);
            string logs = Path.Combine(Paths.CommonAppDataPath, "Logs");
            Assert.Contains(marker, ReadShared(Path.Combine(logs, "Log.txt")));
            Assert.Contains("audit " + marker, ReadShared(Path.Combine(logs, "AuditLog.txt")));
            // The info line went to Log and must not appear in the audit file.
            Assert.DoesNotContain("info " + marker, ReadShared(Path.Combine(logs, "AuditLog.txt")));
        }

        static string ReadShared(string path)
        {
            // FileShare.ReadWrite lets the read open a file that another handle still holds open
            // for writing.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }
    }
}

namespace SYLELIN.Utility.Tests
{
    using System.Data;
    using System.Diagnostics;
    using System.Windows.Forms;

    public class Sample
    {
        public string Name;
        public int[] Values;
    }

    [Serializable]
    public class BinarySample
    {
        public string Name;
    }

    public class FileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, which
        /// Dispose deletes with everything in it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "utiltest-" + Guid.NewGuid().ToString("N"));

        public FileTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void XmlAndBinaryRoundTrip()
        {
            string file = Path.Combine(dir, "sample.xml");
            Xml.Save(file, new Sample { Name = "scan", Values = new[] { 1, 2, 3 } });
            Sample loaded = new Sample();
            Xml.Load(file, ref loaded);
            Assert.Equal("scan", loaded.Name);
            Assert.Equal(new[] { 1, 2, 3 }, loaded.Values);

            string bin = Path.Combine(dir, "sample.bin");
            Xml.SaveBinary(bin, new BinarySample { Name = "raw" });
            BinarySample loadedBinary = new BinarySample();
            Xml.LoadBinary(bin, ref loadedBinary);
            Assert.Equal("raw", loadedBinary.Name);

            // a file that holds another type is refused before that type is built
            Xml.SaveBinary(bin, new System.Collections.ArrayList { "other" });
            // The target is typed as BinarySample while the file holds an ArrayList, so the load
            // throws SerializationException.
            object expected = new BinarySample();
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => Xml.LoadBinary(bin, ref expected));
        }

        [Fact]
        public void CsvIsReadIntoATableKeyedOnTheFirstColumn()
        {
            string file = Path.Combine(dir, "table.csv");
            File.WriteAllLines(file, new[] { "Id,Name", "1,alpha", "2,beta" });
            DataTable table = CSVFileIO.GetDataTableFromFile(file, "T");
            Assert.Equal(2, table.Rows.Count);
            // DataRowCollection.Find needs a primary key, so this lookup by "2" shows that the Id
            // column became the key.
            Assert.Equal("beta", table.Rows.Find("2")["Name"]);
            Assert.Throws<ArgumentException>(() => CSVFileIO.GetDataTableFromFile(Path.Combine(dir, "none.csv"), "T"));
        }

        [Fact]
        public void PathsGiveTheApplicationFolders()
        {
            Assert.True(Directory.Exists(Paths.CommonAppDataPath));
            Assert.True(Directory.Exists(Paths.UserAppDataPath));
        }

        [Fact]
        public void UnitTestIODumpIsReadBackByLoadDumper()
        {
            // The name and id given here produce the file name Find_42.xml that LoadDumper reads
            // below.
            using (var dump = new UnitTestIO("Find", "42", dir))
            {
                dump.AddItemBeforeAlgorithm("Width", 512);
                dump.AddItemBeforeAlgorithm("Image", new byte[] { 1, 2, 3 });
                dump.AddItemAfterAlgorithm("Found", true);
                Assert.True(dump.Dump());
            }
            using (var reader = new UnitTestIO("Find", "42", dir))
            {
                Assert.True(reader.LoadDumper(Path.Combine(dir, "Find_42.xml")));
                Assert.Equal("512", reader.GetValueBeforeAlgorithm("Width"));
                Assert.Equal(new byte[] { 1, 2, 3 }, reader.GetArrayValueBeforeAlgorithm("Image"));
                // A bool is stored as bool.TrueString, "True", and read back as that string.
                Assert.Equal(bool.TrueString, reader.GetValueAfterAlgorithm("Found"));
            }
        }

        [Fact]
        public void RunCommandRunsACommandLineAndTimesOut()
        {
            string standIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cmd");
            // The folder named cmd under the base directory is put first on PATH, so commands
            // found there take precedence for RunCommand and XCopy.
            Environment.SetEnvironmentVariable("PATH", standIn + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            string target = Path.Combine(dir, "made.txt");
            Assert.True(Command.RunCommand("echo made > \"" + target + "\"", 10000));
            Assert.Equal("made", File.ReadAllText(target).Trim());
            // The 200 ms timeout ends before the 5 second sleep does, so RunCommand returns false.
            Assert.False(Command.RunCommand("sleep 5", 200));

            string copyTarget = Path.Combine(dir, "copy");
            Directory.CreateDirectory(copyTarget);
            Assert.True(Command.XCopy(target, copyTarget, "/Y", 10000));
            Assert.True(File.Exists(Path.Combine(copyTarget, "made.txt")));
            // The call with empty options and a timeout of 999 is refused with ArgumentException
            // before it copies.
            Assert.Throws<ArgumentException>(() => Command.XCopy(target, copyTarget, "", 999));
        }
    }

    public class TraceManagerTests
    {
        /// <summary>
        /// Records every written line. The category overload prepends the category, so the EndsWith
        /// check below holds either way.
        /// </summary>
        class Capture : TraceListener
        {
            public readonly List<string> Lines = new List<string>();
            public override void Write(string message) { }
            public override void WriteLine(string message) { Lines.Add(message); }
            public override void WriteLine(string message, string category) { Lines.Add(category + message); }
        }

        [Fact]
        public void SwitchFromTheAppConfigFiltersByLevel()
        {
            var capture = new Capture();
            // Trace.Listeners is global, so the listener is removed in finally, even when a write
            // throws.
            Trace.Listeners.Add(capture);
            try
            {
                TraceManager.WriteLine(TraceLevel.Info, "shown {0}", 1);
                // The switch set in the app config lets Info through but not the more detailed
                // Verbose.
                TraceManager.WriteLine(TraceLevel.Verbose, "hidden {0}", 2);
            }
            finally { Trace.Listeners.Remove(capture); }
            Assert.Contains(capture.Lines, l => l.EndsWith("shown 1"));
            Assert.DoesNotContain(capture.Lines, l => l.Contains("hidden 2"));
        }
    }

    public class WindowTests
    {
        [Fact]
        public void ScreenCompareMatchesItsBaselineAndNotAChangedForm()
        {
            string baseline = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bmp");
            using (var form = new Form { Width = 200, Height = 120 })
            {
                var label = new Label { Text = "baseline", Width = 150 };
                form.Controls.Add(label);
                // The form is shown and its messages pumped so the label is painted before the
                // capture.
                form.Show();
                Application.DoEvents();
                var compare = new ScreenCompare();
                compare.BitMapFromForm(form).Save(baseline);
                Assert.True(compare.CompareBitmaps(form, baseline));
                label.Text = "changed";
                Application.DoEvents();
                // Only the label text changed, and that alone must make the bitmap comparison
                // fail.
                Assert.False(compare.CompareBitmaps(form, baseline));
            }
            // Deleted after the using block, once the form has been disposed.
            File.Delete(baseline);
        }
    }
}

namespace SYLELIN.Utility.Tests
{
    using System.Linq;
    using System.Windows.Forms;
    using SYLELIN.Utility.UI;

    public class ListViewSorterTests
    {
        [Fact]
        public void ColumnClickSortsAscendingThenDescending()
        {
            using (var form = new Form())
            {
                var view = new ListView { View = View.Details };
                // The Tag of each column selects how the sorter compares: as text or as numbers.
                view.Columns.Add(new ColumnHeader { Text = "Name", Tag = "string" });
                view.Columns.Add(new ColumnHeader { Text = "Count", Tag = "number" });
                foreach (var row in new[] { new[] { "b", "10" }, new[] { "c", "9" }, new[] { "a", "100" } })
                    view.Items.Add(new ListViewItem(row));
                form.Controls.Add(view);
                var sorter = new ListViewSorter();
                view.ColumnClick += sorter.ProcessColumnClick;
                form.Show();

                Func<int, string[]> column = c => view.Items.Cast<ListViewItem>().Select(i => i.SubItems[c].Text).ToArray();
                // Calling the handler directly does not raise ColumnClick, so each sort here
                // happens once.
                sorter.ProcessColumnClick(view, new ColumnClickEventArgs(1));
                string[] first = column(1);
                // Numbers sort by value. As text the order would be "10", "100", "9".
                Assert.Equal(new[] { "9", "10", "100" }, first);
                sorter.ProcessColumnClick(view, new ColumnClickEventArgs(1));
                // A second click on the same column reverses the order.
                Assert.Equal(first.Reverse(), column(1));
                sorter.ProcessColumnClick(view, new ColumnClickEventArgs(0));
                // Clicking a new column sorts it ascending, here as text: a, b, c.
                Assert.Equal(new[] { "a", "b", "c" }, column(0));
            }
        }
    }
}

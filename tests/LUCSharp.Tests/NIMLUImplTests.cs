using System;
using System.IO;
using System.Threading;
using Xunit;

namespace LUCSharp.Tests
{
    // NIMLUImpl through ManagedLib and the JniLU stand-in (stubs/JniLU), with a NIM config file of its own.
    public class NIMLUImplTests : IDisposable
    {
        private const string Request = "<msg:SYLELIN-XML xmlns:msg=\"http://www.dranovel.zenlelio.com/sylelin-xml/Message\">" +
            "<msg:Request><msg:Command><msg:sylelin_command>C-STORE</msg:sylelin_command><msg:message_id>7</msg:message_id>" +
            "</msg:Command></msg:Request></msg:SYLELIN-XML>";
        private readonly string _config = Path.GetTempFileName();
        // One instance for every test: the finalizer of the last instance ends the shared worker.
        private static readonly NIMLUImpl _nim = new NIMLUImpl();

        public NIMLUImplTests()
        {
            File.WriteAllText(_config, "<config xmlns=\"http://www.dranovel.zenlelio.com/nim\"><NIM-JNI-LU><java-home>/jre</java-home>" +
                "<java-vm-args><arg>-Xmx64m</arg></java-vm-args></NIM-JNI-LU></config>");
            _nim.LuConfigUrl = _config;
        }

        public void Dispose()
        {
            Assert.True(Run(_nim.Exit));
            File.Delete(_config);
        }

        // A hanging call must fail the test, not the whole run.
        private static bool Run(ThreadStart call)
        {
            var thread = new Thread(call) { IsBackground = true };
            thread.Start();
            return thread.Join(10000);
        }

        [Fact]
        public void RectangularBinaryDataIsHandedToTheNimAndBack()
        {
            _nim.Init();
            byte[,] data = { { 1, 2, 3 }, { 4, 5, 6 } };
            NIMResponseNotJagged response = _nim.Execute(Request, data, 2, 3);
            Assert.Equal(0, response.ErrorCode);
            Assert.Contains("<msg:message_id_being_responded_to>7<", response.SylelinXmlData);
            Assert.Equal(data, response.BinaryData);
        }

        [Fact]
        public void InitAfterExitStartsTheNimAgain()
        {
            _nim.Init();
            _nim.Exit();
            // An ended worker used to be kept, and Init then waited for it forever.
            Assert.True(Run(_nim.Init));
            Assert.Equal(0, _nim.Execute(Request, new byte[0][]).ErrorCode);

            // another instance that is dropped and finalized leaves the shared NIM running
            Assert.True(Run(() => new NIMLUImpl()));
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.Equal(0, _nim.Execute(Request, new byte[0][]).ErrorCode);
        }
    }
}

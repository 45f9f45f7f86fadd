/*
 * Drives the camera DLL through one ordered sequence, because each call depends on the open or
 * closed state the previous calls left. The DLL returns 0 for success and -1 for failure. Status
 * fails before initialization. After both devices are initialized, "ssf 12000" is answered with
 * "OK>", an unknown command fails, and status reports the 12000 Hz line rate that was set. A
 * second closeAtmel fails.
 */
using System.Text;
using Xunit;

namespace SYLELIN.SDOCT.Calibration.SpectrometerGUI.Tests
{
    public class CameraDllTests
    {
        [Fact]
        public void InitStatusCommandAndCloseReachTheCameraDll()
        {
            var reply = new StringBuilder(256);
            Assert.Equal(-1, CameraDll.getStatusDalsa(reply, reply.Capacity));
            Assert.Equal(0, CameraDll.initDalsa(2));
            Assert.Equal(0, CameraDll.initAtmel(5));
            var command = new StringBuilder("ssf 12000");
            Assert.Equal(0, CameraDll.sendCommandDalsa(reply, reply.Capacity, command, command.Length));
            Assert.Equal("OK>", reply.ToString());
            command = new StringBuilder("xyz");
            Assert.Equal(-1, CameraDll.sendCommandDalsa(reply, reply.Capacity, command, command.Length));
            Assert.Equal(0, CameraDll.getStatusDalsa(reply, reply.Capacity));
            Assert.StartsWith("COM2 Line Rate: 12000 Hz", reply.ToString());
            Assert.Equal(0, CameraDll.closeDalsa());
            Assert.Equal(0, CameraDll.closeAtmel());
            Assert.Equal(-1, CameraDll.closeAtmel());
        }
    }
}

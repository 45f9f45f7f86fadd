/*
 * Checks that CirrusDecoder.Encode changes a 64-byte buffer in place and that Decode restores it,
 * compared against a clone taken before encoding.
 */
using SYLELIN.Utility;
using Xunit;

namespace SYLELIN.Utility.Tests
{
    public class CirrusDecoderTests
    {
        [Fact]
        public void EncodeThenDecodeGivesBackTheInput()
        {
            byte[] data = new byte[64];
            for (int i = 0; i < data.Length; i++) data[i] = (byte)(i * 7);
            byte[] copy = (byte[])data.Clone();
            CirrusDecoder.Encode(data);
            Assert.NotEqual(copy, data);
            CirrusDecoder.Decode(data);
            Assert.Equal(copy, data);
        }
    }
}

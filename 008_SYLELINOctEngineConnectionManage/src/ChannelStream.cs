using System.IO;
using System.ServiceModel.Channels;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// A streamed service reply together with the channel that carries it: closing the stream closes the channel,
    /// which is not used for another call (see BaseProxyWrapper.CallService).
    /// </summary>
    internal sealed class ChannelStream : Stream
    {
        private readonly Stream _stream;
        private readonly IChannel _channel;

        internal ChannelStream(Stream stream, IChannel channel)
        {
            _stream = stream;
            _channel = channel;
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { return _stream.Length; } }
        public override long Position { get { return _stream.Position; } set { throw new System.NotSupportedException(); } }
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) { return _stream.Read(buffer, offset, count); }
        public override long Seek(long offset, SeekOrigin origin) { throw new System.NotSupportedException(); }
        public override void SetLength(long value) { throw new System.NotSupportedException(); }
        public override void Write(byte[] buffer, int offset, int count) { throw new System.NotSupportedException(); }

        /// <summary>
        /// Closes the channel (Mono's NetTcp keeps the connection of an aborted streamed channel in a state that makes
        /// the next connection's preamble fail), aborting it only when closing fails.
        /// </summary>
        internal static void CloseChannel(IChannel channel)
        {
            try
            {
                channel.Close();
            }
            catch (System.Exception)
            {
                channel.Abort();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _stream.Dispose();
                CloseChannel(_channel);
            }
            base.Dispose(disposing);
        }
    }
}

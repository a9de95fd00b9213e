// Stand-in for Unity.IO.Compression's DeflateStream (the plug-in can't be had here): hands on to
// System.IO.Compression.DeflateStream. Read fills the buffer until the data ends, as that older port
// does, where the newer one may return after fewer bytes.
using System.IO;

namespace Unity.IO.Compression
{
    /// <summary>
    /// Maps this enum onto the System.IO.Compression mode and forwards every Stream member to that
    /// inner stream. Disposing this stream disposes the inner one, as the plug-in's stream does.
    /// </summary>
    public enum CompressionMode
    {
        Decompress = 0,
        Compress = 1
    }

    public class DeflateStream : Stream
    {
        readonly System.IO.Compression.DeflateStream inner;

        public DeflateStream(Stream stream, CompressionMode mode)
        {
            inner = mode == CompressionMode.Compress
                ? new System.IO.Compression.DeflateStream(stream, System.IO.Compression.CompressionMode.Compress)
                : new System.IO.Compression.DeflateStream(stream, System.IO.Compression.CompressionMode.Decompress);
        }

        public override bool CanRead { get { return inner.CanRead; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return inner.CanWrite; } }
        public override long Length { get { return inner.Length; } }
        public override long Position
        {
            get { return inner.Position; }
            set { inner.Position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = inner.Read(buffer, offset + total, count - total);
                if (read == 0) break;
                total += read;
            }
            return total;
        }

        public override void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); }
        public override void Flush() { inner.Flush(); }
        public override long Seek(long offset, SeekOrigin origin) { return inner.Seek(offset, origin); }
        public override void SetLength(long value) { inner.SetLength(value); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}

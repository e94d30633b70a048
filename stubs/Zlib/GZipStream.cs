// Stands in for the Zlib library's GZipStream, ZlibStream, CompressionMode and ZlibException (namespace Zlib);
// the work is done by System.IO.Compression.GZipStream and ZLibStream.
using System;
using System.IO;

namespace Zlib
{
    public enum CompressionMode
    {
        Decompress = 0,
        Compress = 1
    }

    /// <summary>
    /// A gzip stream over another stream; closing it closes that stream too.
    /// </summary>
    public class GZipStream : System.IO.Compression.GZipStream
    {
        public GZipStream(Stream stream, CompressionMode mode)
            : base(stream, (System.IO.Compression.CompressionMode)mode)
        {
        }

        /// <summary>
        /// Reads the rest of the decompressed data into a new stream at position 0. Broken data, or
        /// a length that does not match the gzip trailer of a seekable source (a cut-off body),
        /// throws ZlibException.
        /// </summary>
        public MemoryStream ReadFromStream()
        {
            var result = ZlibStream.CopyAll(this, "gzip");
            var source = BaseStream;
            if (source.CanSeek && source.Length >= 18)
            {
                var trailer = ZlibStream.Trailer(source);
                if (BitConverter.ToUInt32(trailer, 0) != (uint)result.Length)
                {
                    throw new ZlibException("Gzip data is cut off", null);
                }
            }
            result.Position = 0;
            return result;
        }
    }

    /// <summary>
    /// A zlib ("deflate" content encoding) stream over another stream; closing it closes that stream too.
    /// </summary>
    public class ZlibStream : IDisposable
    {
        private readonly System.IO.Compression.ZLibStream _stream;

        public ZlibStream(Stream stream, CompressionMode mode)
        {
            _stream = new System.IO.Compression.ZLibStream(stream, (System.IO.Compression.CompressionMode)mode);
        }

        public void Dispose()
        {
            _stream.Dispose();
        }

        /// <summary>
        /// Reads the rest of the decompressed data into a new stream at position 0. Broken data, or
        /// data that does not match the Adler-32 trailer of a seekable source (a cut-off body),
        /// throws ZlibException.
        /// </summary>
        public MemoryStream ReadFromStream()
        {
            var result = CopyAll(_stream, "zlib");
            var source = _stream.BaseStream;
            if (source.CanSeek && source.Length >= 6)
            {
                var trailer = Trailer(source);
                uint a = 1, b = 0;
                foreach (var x in result.GetBuffer().AsSpan(0, (int)result.Length))
                {
                    a = (a + x) % 65521;
                    b = (b + a) % 65521;
                }
                if ((uint)(trailer[0] << 24 | trailer[1] << 16 | trailer[2] << 8 | trailer[3]) != (b << 16 | a))
                {
                    throw new ZlibException("Zlib data is cut off", null);
                }
            }
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// The last four bytes of a seekable compressed body: gzip's length field, zlib's Adler-32.
        /// </summary>
        internal static byte[] Trailer(Stream source)
        {
            source.Position = source.Length - 4;
            var trailer = new byte[4];
            source.Read(trailer, 0, 4);
            return trailer;
        }

        internal static MemoryStream CopyAll(Stream decompressing, string format)
        {
            var result = new MemoryStream();
            try
            {
                decompressing.CopyTo(result);
            }
            catch (InvalidDataException e)
            {
                throw new ZlibException("Bad " + format + " data: " + e.Message, e);
            }
            return result;
        }
    }

    public class ZlibException : Exception
    {
        public ZlibException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

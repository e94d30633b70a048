// Stands in for the Zlib library's GZipStream, CompressionMode and ZlibException (namespace Zlib);
// the work is done by System.IO.Compression.GZipStream.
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
            var result = new MemoryStream();
            try
            {
                CopyTo(result);
            }
            catch (InvalidDataException e)
            {
                throw new ZlibException("Bad gzip data: " + e.Message, e);
            }
            var source = BaseStream;
            if (source.CanSeek && source.Length >= 18)
            {
                source.Position = source.Length - 4;
                var trailer = new byte[4];
                source.Read(trailer, 0, 4);
                if (BitConverter.ToUInt32(trailer, 0) != (uint)result.Length)
                {
                    throw new ZlibException("Gzip data is cut off", null);
                }
            }
            result.Position = 0;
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

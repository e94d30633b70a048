using System;
using System.Text;

namespace Assets.Model.Base.Network.HttpServer.Utils
{
	/// <summary>
	/// Text to bytes for request bodies, and the Content-Encoding of a reply.
	/// </summary>
	public static class StreamUtils
	{
		public static byte[] EncodeToBytes(string data, StreamEncodingType encoding)
		{
			// Bodies are sent as UTF-8; only replies come gzipped.
			return Encoding.UTF8.GetBytes(data);
		}

		public static StreamEncodingType GetEncodingType(string contentEncoding)
		{
			return contentEncoding != null && contentEncoding.IndexOf("gzip", StringComparison.OrdinalIgnoreCase) >= 0
				? StreamEncodingType.GZip
				: StreamEncodingType.NoEncoding;
		}
	}
}

/*
 * Holds the outcome of one command: status, body, content type and charset on success, or the
 * exception, headers and byte count on failure. HttpCmd fills it through InitHttpOnOk or
 * InitHttpOnError, and InitHttpOnOkFromCache fills it from a cache entry.
 */
using System;
using System.IO;
using System.Net;
using Assets.Model.Base.Network.HttpServer.Caching;

namespace Assets.Model.Base.Network.HttpServer
{
	public class HttpResponse
	{
		public HttpResponse()
		{
		}

		public HttpStatusCode HttpCode { get; private set; }

		public WebHeaderCollection HttpHeaders { get; private set; }

		public MemoryStream HttpData { get; private set; }

		public string HttpContentType { get; private set; }

		public string HttpCharset { get; private set; }

		public HttpCacheItem HttpCacheItem { get; set; }

		public Exception Exception { get; private set; }

		public long BytesRead { get; private set; }

		public void InitHttpOnOkFromCache(HttpCacheItem cacheItem, MemoryStream data)
		{
			HttpCode = HttpStatusCode.OK;
			HttpData = data;
			HttpContentType = cacheItem.ContentType;
			HttpCharset = cacheItem.Charset;
			HttpCacheItem = cacheItem;
		}

		public void InitHttpOnOk(HttpStatusCode code, string contentType, string characterSet, MemoryStream data)
		{
			HttpCode = code;
			HttpData = data;
			// With no body, the content type and charset are left unset.
			if (HttpData == null)
			{
				return;
			}
            
			var mediaType = contentType;
			if (!string.IsNullOrEmpty(mediaType))
			{
				// Only the media type is kept; for example "text/html; charset=utf-8" gives
				// "text/html".
				mediaType = mediaType.Split(';')[0];
			}

			var charSet = characterSet;
			// With no reported charset, it is parsed from the raw header. In the example above,
			// the value after "charset=" runs to the next space, quote or semicolon, giving
			// "utf-8". With no terminator, IndexOfAny returns -1 and the rest of the string is
			// taken.
			if (string.IsNullOrEmpty(charSet))
			{
				const string CharsetToken = "charset=";
				var charsetPos = contentType.IndexOf(CharsetToken, StringComparison.InvariantCulture);
				if (charsetPos >= 0)
				{
					charsetPos += CharsetToken.Length;
					var charsetEndPos = contentType.IndexOfAny(new[] { ' ', '"', ';'}, charsetPos);
					charSet = charsetEndPos <= 0 ? contentType.Substring(charsetPos) : contentType.Substring(charsetPos, charsetEndPos - charsetPos);
				}
			}

			HttpContentType = mediaType;
			HttpCharset = charSet;
		}

		public void InitHttpOnError(Exception e, WebHeaderCollection headers, long bytesRead)
		{
			// Stays 0 unless the exception carries an HTTP response, so failures without one have
			// HttpCode 0.
			var code = default(HttpStatusCode);

			var webEx = e as WebException;
			if (webEx != null)
			{
				var webResp = webEx.Response as HttpWebResponse;
				if (webResp != null)
				{
					code = webResp.StatusCode;
				}
			}

			// These are the headers HttpCmd captured from an OK response, or null when none was
			// read.
			HttpHeaders = headers;
			HttpCode = code;
			Exception = e;
			BytesRead = bytesRead;
		}
	}
}

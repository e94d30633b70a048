/*
 * Describes one HTTP call: URL, method, extra headers, an optional body and a tag used in log
 * lines. It turns these into a new HttpWebRequest on each BuildWebRequest call. Subclasses fill
 * them through the protected setters and can adjust them in OnPreBuildWebRequest.
 */
using System;
using System.Diagnostics;
using System.Net;
using Assets.Model.Base.Network.HttpServer.Utils;

namespace Assets.Model.Base.Network.HttpServer
{
	public class HttpRequest
	{
		public HttpRequest(string url, string httpMethod, string tag)
		{
			Url = url;
			HttpMethod = httpMethod;
			HttpHeaders = new WebHeaderCollection();
			Tag = tag;
		}

		protected HttpRequest()
		{
			HttpHeaders = new WebHeaderCollection();
		}

		public string Url { [DebuggerStepThrough] get; protected set; }
		public string HttpMethod { [DebuggerStepThrough] get; protected set; }
		public WebHeaderCollection HttpHeaders { [DebuggerStepThrough] get; private set; }
		public byte[] HttpBody { [DebuggerStepThrough] get; private set; }

		public string Tag { [DebuggerStepThrough] get; protected set; }

		public HttpRequest UseHttpGet()
		{
			HttpMethod = "GET";
			return this;
		}

		protected void SetHttpBody(byte[] data)
		{
			HttpBody = data;
		}

		protected void SetHttpBody(string data)
		{
			// Strings are converted by StreamUtils with NoEncoding; a null string clears the body,
			// and HttpCmd then sends no body.
			HttpBody = data != null ? StreamUtils.EncodeToBytes(data, StreamEncodingType.NoEncoding) : null;
		}

		protected virtual void OnPreBuildWebRequest()
		{
		}

		public HttpWebRequest BuildWebRequest()
		{
			if (Url == null)
			{
				throw new InvalidOperationException("Url must be set");
			}

			// The hook runs after the Url check, so it can change an existing Url, headers or body
			// but cannot supply a missing Url; it runs again for every retry attempt.
			OnPreBuildWebRequest();
            
			var request = (HttpWebRequest)WebRequest.Create(Url);
			request.Method = HttpMethod;
			// Only the caller's headers are copied here; HttpCmd adds its standard and failover
			// headers afterwards.
			foreach (var key in HttpHeaders.AllKeys)
			{
				request.Headers.Add(key, HttpHeaders[key]);
			}
			return request;
		}
	}
}

/*
 * Stores one cached HTTP body in a file together with its content type and charset, writing it
 * from a response and reading it back into a memory stream for a response.
 */
using System;
using System.IO;

namespace Assets.Model.Base.Network.HttpServer.Caching
{
	public class HttpCacheItem
	{
		public HttpCacheItem(string url, string dataFilePath)
		{
			Url = url;
			DataFilePath = dataFilePath;
		}

		public string Url { get; private set; }

		public string ContentType;
		public string Charset;

		public string DataFilePath { get; private set; }

		public bool SavedToFile;

		public void Write(HttpResponse response)
		{
			// Rewinds the body so the whole stream is copied even if it was read before;
			// FileMode.Create overwrites any earlier file.
			response.HttpData.Position = 0;
			using (var memoryStream = new FileStream(DataFilePath, FileMode.Create, FileAccess.Write))
			{
				Copy(response.HttpData, memoryStream);
			}

			ContentType = response.HttpContentType;
			Charset = response.HttpCharset;
			SavedToFile = true;
		}

		public void Read(HttpResponse response)
		{
			// Only the file's existence is checked here, not SavedToFile.
			if (!File.Exists(DataFilePath))
			{
				throw new InvalidOperationException("Cached file was not found");
			}

			var memoryStream = new MemoryStream();
			using (var fileStream = new FileStream(DataFilePath, FileMode.Open, FileAccess.Read))
			{
				Copy(fileStream, memoryStream);
			}

			response.InitHttpOnOkFromCache(this, memoryStream);
		}

		private void Copy(Stream from, Stream to)
		{
			int read;
			var buf = new byte[4096];
			while ((read = from.Read(buf, 0, buf.Length)) != 0)
			{
				to.Write(buf, 0, read);
			}
		}

		public void Delete()
		{
			// An item with no path has nothing to delete.
			if (string.IsNullOrEmpty(DataFilePath))
			{
				return;
			}

			File.Delete(DataFilePath);
		}
	}
}

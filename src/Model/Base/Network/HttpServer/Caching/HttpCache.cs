/*
 * Maps keys to cache items under a lock, creating an item with a fresh temp file path the first
 * time a key is requested, and Clear deletes every item's file before emptying the map.
 */
using System.Collections.Generic;
using System.IO;

namespace Assets.Model.Base.Network.HttpServer.Caching
{
	public static class HttpCache
	{
		public static string TempFolderPath;

		private static readonly Dictionary<string, HttpCacheItem> Items = new Dictionary<string, HttpCacheItem>();

		public static HttpCacheItem Get(string key)
		{
			lock (Items)
			{
				if (Items.ContainsKey(key))
				{
					return Items[key];
				}

				var result = new HttpCacheItem(key, GenerateFileName(TempFolderPath));
				Items.Add(key, result);
				return result;
			}
		}

		public static void Clear()
		{
			lock (Items)
			{
				foreach (var item in Items)
				{
					item.Value.Delete();
				}

				Items.Clear();
			}
		}

		private static string GenerateFileName(string folder = null)
		{
			// Uses a random .tmp name inside TempFolderPath when it is set; otherwise
			// Path.GetTempFileName, which also creates an empty file in the system temp folder.
			return !string.IsNullOrEmpty(folder)
				       ? Path.Combine(folder, Path.GetRandomFileName() + ".tmp")
				       : Path.GetTempFileName();
		}
	}
}

/*
 * Tracks map blocks marked as known, together with the server time each was added, and reports
 * which blocks of a rectangle are not known. There are two independent caches, one for Map blocks
 * of 20 coordinate units and one for TowersMap blocks of 2000 units, selected by MapCacheTypeId.
 * GetUnknownBlocks first drops entries older than the notes refresh timeout. It then splits the
 * rectangle into block cells and returns the cells absent from the cache. Each cache list is
 * locked on itself for every read or write.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Model.Base.Gameplay.Map
{
	/// <summary>
	/// Contains information about known location blocks (chunks) and expiration time
	/// </summary>
	public class MapManager
	{
		private class CacheItem
		{
			public MapPos Position
			{
				get;
				set;
			}

			public DateTime AddedTime
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Edge length of one block, in map coordinates, for the Map cache and the TowersMap cache
		/// respectively.
		/// </summary>
		private const int BlockSize = 20;
		private const int TowerBlockSize = 2000;

		private readonly List<CacheItem> _knownBlocksWithTime = new List<CacheItem>();
		private readonly List<CacheItem> _knownTowersBlocksWithTime = new List<CacheItem>();

		public MapManager()
		{

		}

		/// <summary>
		/// Positions are stored as given, so they must already be block coordinates, such as those
		/// GetUnknownBlocks returns. Duplicates are appended, not merged.
		/// </summary>
		public void AddKnownBlocks(IEnumerable<MapPos> blocks, MapCacheTypeId typeId)
		{
			var items = GetCacheById(typeId);
			AddKnownBlocks(blocks, items);
		}

		public List<MapPos> GetUnknownBlocks(MapRect rect, MapCacheTypeId typeId)
		{
			var items = GetCacheById(typeId);
			var blockSize = GetBlockSize(typeId);

			return GetUnknownBlocks(rect, items, blockSize);
		}

		public void Clear(MapCacheTypeId typeId)
		{
			var items = GetCacheById(typeId);

			lock (items)
			{
				items.Clear();
			}
		}

        public void Clear()
        {
            Clear(MapCacheTypeId.Map);
            Clear(MapCacheTypeId.TowersMap);
        }

		private void AddKnownBlocks(IEnumerable<MapPos> blocks, List<CacheItem> items)
		{
			var now = AppModel.ServerTime.UtcNow;
			lock (items)
			{
				foreach (var block in blocks)
				{
					items.Add(new CacheItem
					{
						Position = block,
						AddedTime = now
					});
				}
			}
		}

		private void RemoveExpiredKnownBlocks(List<CacheItem> items)
		{
			var now = AppModel.ServerTime.UtcNow;

			lock (items)
			{
				// remove staled blocks
				for (int i = 0; i < items.Count; )
				{
					// The loop walks by index and advances only when nothing was removed, so the
					// element that shifted into slot i is checked next. An entry older than
					// KnownUserNotesRefreshTimeoutMs is dropped; one exactly at the timeout stays.
					var item = items[i];
					var addedTime = item.AddedTime;
					var timeout = TimeSpan.FromMilliseconds(AppModel.ServerRequestResponse.KnownUserNotesRefreshTimeoutMs);
					if (now - addedTime > timeout)
					{
						items.RemoveAt(i);
					}
					else
					{
						i++;
					}
				}
			}
		}

		private List<MapPos> GetUnknownBlocks(MapRect rect, List<CacheItem> items, int blockSize)
		{
			// Expiry runs before filtering, so an expired block is reported as unknown again.
			RemoveExpiredKnownBlocks(items);

			var res = new List<MapPos>();

			lock (items)
			{
				// filter known blocks
				foreach (var block in GetBlocks(rect, blockSize))
				{
					// A linear scan using MapPos value equality, so the cost grows with cache size
					// times block count.
					var isKnown = items.Select(item => item.Position).Any(knownBlock => knownBlock.Equals(block));
					if (!isKnown)
					{
						res.Add(block);
					}
				}
			}

			return res;
		}

		private List<MapPos> GetBlocks(MapRect rect, int blockSize)
		{
			var res = new List<MapPos>();

			// Block bounds are inclusive. A rect with X1 -5 and X2 25 at size 20 maps to blocks
			// -1..1, which is three columns.
			rect = ConvertRectToBlockRect(rect, blockSize);

			for (int x = rect.X1; x <= rect.X2; x++)
			{
				for (int y = rect.Y1; y <= rect.Y2; y++)
				{
                    res.Add(new MapPos(x, y));
				}
			}

			return res;
		}

		private MapRect ConvertRectToBlockRect(MapRect rect, int blockSize)
		{
			var res = new MapRect();

			res.X1 = ConvertPosToBlockPos(rect.X1, blockSize);
			res.X2 = ConvertPosToBlockPos(rect.X2, blockSize);
			res.Y1 = ConvertPosToBlockPos(rect.Y1, blockSize);
			res.Y2 = ConvertPosToBlockPos(rect.Y2, blockSize);

			return res;
		}

		private int ConvertPosToBlockPos(int i, int blockSize)
		{
			// Floor division. Plain integer division truncates toward zero, so negatives are
			// shifted first. At size 20: -1 gives -20/20 = -1, -20 gives -39/20 = -1, -21 gives
			// -40/20 = -2, and 19 gives 0.
			return i < 0 ? (i - blockSize + 1) / blockSize : i / blockSize;
		}

		private List<CacheItem> GetCacheById(MapCacheTypeId typeId)
		{
			switch (typeId)
			{
				case MapCacheTypeId.Map:
					return _knownBlocksWithTime;

                case MapCacheTypeId.TowersMap:
					return _knownTowersBlocksWithTime;

				// An unknown cache type throws ArgumentException; GetBlockSize does the same.
				default:
					throw new ArgumentException("typeId");
			}
		}

		private int GetBlockSize(MapCacheTypeId typeId)
		{
			switch (typeId)
			{
				case MapCacheTypeId.Map:
					return BlockSize;

                case MapCacheTypeId.TowersMap:
					return TowerBlockSize;

				default:
					throw new ArgumentException("typeId");
			}
		}
	}
}

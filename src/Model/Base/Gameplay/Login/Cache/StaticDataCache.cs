/*
 * Caches up to ten static data sets by hash, indexed in static.dat. GetKnownHashes lists every
 * cached hash and Load(hash) reads the matching file. Save writes a new file, evicts the least
 * recently accessed entries when the list is full, and persists the index. Entries from older
 * client major versions are removed at construction, and a file that fails to load is dropped from
 * the index before the exception is rethrown.
 */
using System;
using System.Linq;
using Assets.Model.Base.Gameplay.Logging;
using Assets.Model.Base.Gameplay.Static;
using Json;
using UnityEngine;

namespace Assets.Model.Base.Gameplay.Login.Cache
{
    public class StaticDataCache : CacheBase<StaticData>
    {
        /// <summary>
        /// Counts the entry that Save adds: eviction trims the old list to 9 before adding, so a
        /// saved index holds at most 10.
        /// </summary>
        private const int MaxNumberOfItems = 10;
        private const string InfoFileName = "static.dat";
        private const string StaticDataFileNameFormat = "static-{0}.dat";

        public StaticDataCache()
            : base(StaticDataFileNameFormat, InfoFileName)
        {
            LoadInfo();
            DeleteOldVersions();
        }

        public string[] GetKnownHashes()
        {
            string[] knownHashes = _info.Items.Select(i => i.Hash).ToArray();
            Log.InfoFormat("Get known hashes: {0}", JsonMain.ToJsonStr(knownHashes));
            return knownHashes;
        }

        public StaticData Load(string hash)
        {
            // Find returns the first entry with an equal hash. An unknown hash throws before the
            // try, so the index is left untouched.
            CacheInfo cacheInfo = _info.Items.Find(i => i.Hash == hash);
            if (cacheInfo == null)
                throw new ApplicationException("Hash has not been found: \"" + hash + "\"");

            try
            {
                StaticData staticData = LoadData(cacheInfo);

                SaveInfo(_info);

                return staticData;
            }
            catch (Exception)
            {
                // Only the failing entry is dropped, so the other cached sets stay usable.
                _info.Items.Remove(cacheInfo);
                SaveInfo(_info);
                throw;
            }
        }

        public void Save(string hash, StaticData data)
        {
            try
            {
                CacheInfo newInfo = SaveData(hash, data);
                Info newInfoList = new Info { Items = new System.Collections.Generic.List<CacheInfo>(_info.Items) };

                if (newInfoList.Items.Count >= MaxNumberOfItems)
                {
                    Log.InfoFormat("Shrinking to {0} items", MaxNumberOfItems);
                    // Sorts by LastAccessTime descending, so the least recently used entries sit
                    // at the end and are removed first. For example, with 10 entries the loop
                    // removes the oldest one, leaving 9, and the new entry brings the count back
                    // to 10.
                    newInfoList.Items.Sort((l, r) => r.LastAccessTime.CompareTo(l.LastAccessTime));
                    while (newInfoList.Items.Count >= MaxNumberOfItems)
                    {
                        int i = newInfoList.Items.Count - 1;
                        var info = newInfoList.Items[i];
                        newInfoList.Items.RemoveAt(i);
                        Log.InfoFormat("Removed item: {0} (\"{1}\", created at {2}, last time accessed at {3})", info.FileName, info.Hash, info.CreationTime, info.LastAccessTime);
                        DeleteFile(_path + info.FileName);
                    }
                }

                newInfoList.Items.Add(newInfo);

                SaveInfo(newInfoList);

                // The copy replaces _info only after SaveInfo has been called on it.
                _info = newInfoList;
            }
            catch(Exception ex)
            {
                Log.Error("Unable to save static data", ex);
            }
        }
    }
}

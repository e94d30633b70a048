/*
 * Keeps at most one cached bundles manifest on disk, indexed in manifestinfo.dat. The constructor
 * loads the index and drops entries from older client major versions. GetHash reports the stored
 * hash or null, Load reads the first entry, and Save writes a new file, deletes every previously
 * indexed file and saves an index holding only the new entry. Any load failure empties the index
 * and rethrows.
 */
using System;
using System.Linq;
using Assets.Model.Base.Gameplay.Login.Bundles;
using Json;

namespace Assets.Model.Base.Gameplay.Login.Cache
{
    public class ManifestCache : CacheBase<VersionedManifest>
    {
        private const string InfoFileName = "manifestinfo.dat";
        private const string ManifestCacheNameFormat = "manifest-{0}.dat";

        public ManifestCache()
            : base(ManifestCacheNameFormat, InfoFileName)
        {
            LoadInfo();
            DeleteOldVersions();
        }

        public string GetHash()
        {
            // Null when nothing is cached.
            return _info.Items.Any() ? _info.Items.First().Hash : null;
        }

        public VersionedManifest Load()
        {
            try
            {
                if (!_info.Items.Any())
                    throw new ApplicationException("No cached manifests");

                // LoadData also updates the entry's LastAccessTime, which the following SaveInfo
                // persists.
                VersionedManifest versionedManifest = LoadData(_info.Items.First());

                SaveInfo(_info);

                return versionedManifest;
            }
            catch (Exception)
            {
                // Clearing the whole index makes GetHash return null afterwards; LoadData has
                // already tried to delete an unreadable file.
                _info.Items.Clear();
                SaveInfo(_info);
                throw;
            }
        }

        public void Save(string hash, VersionedManifest data)
        {
            try
            {
                CacheInfo newInfo = SaveData(hash, data);
                Info newInfoList = new Info {Items = new System.Collections.Generic.List<CacheInfo>(_info.Items)};

                // Removes entries from the end and deletes each file. With two old entries, both
                // files go before the new entry is added, so the index ends with exactly one item.
                while (newInfoList.Items.Count > 0)
                {
                    int i = newInfoList.Items.Count - 1;
                    var info = newInfoList.Items[i];
                    newInfoList.Items.RemoveAt(i);
                    Log.InfoFormat("Removed item: {0} (\"{1}\", created at {2}, last time accessed at {3})", info.FileName, info.Hash, info.CreationTime, info.LastAccessTime);
                    DeleteFile(_path + info.FileName);
                }

                newInfoList.Items.Add(newInfo);

                SaveInfo(newInfoList);

                // Working on a copy means an exception in the loop above leaves _info unchanged.
                _info = newInfoList;
            }
            catch(Exception ex)
            {
                Log.Error("Unable to save manifest", ex);
            }
        }
    }
}

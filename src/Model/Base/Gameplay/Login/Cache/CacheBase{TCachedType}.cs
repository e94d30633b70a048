/*
 * Adds the data-file half of the cache. A value is serialized to JSON, written through a GZip
 * stream into a file named from DataFileNameFormat and the current UTC ticks, and described by a
 * new CacheInfo that the caller adds to the index. Reading reverses the chain (file, GZip, UTF-8
 * reader, JSON) and refreshes the entry's LastAccessTime in memory; that time only reaches disk
 * when the caller saves the index. A failed read deletes the data file and rethrows, and a failed
 * write deletes the partial file and returns null.
 */
using System;
using System.IO;
using Assets.Model.Base.Gameplay.Login.Bundles;
using Assets.Model.Base.Gameplay.Static;
using Json;
using Zlib;

namespace Assets.Model.Base.Gameplay.Login.Cache
{
    public abstract class CacheBase<TCachedType> : CacheBase
    {
        protected CacheBase(string fileFormat, string infoFileName) : base(fileFormat, infoFileName)
        {
        }

        protected TCachedType LoadData(CacheInfo info)
        {
            string fileName = info.FileName;
            string fullName = _path + fileName;

            try
            {
                string json;
                // Opening a missing file throws into the catch, which tries to delete the file and
                // rethrows, so callers must handle the exception.
                using (FileStream sr = File.Open(fullName, FileMode.Open))
                using (GZipStream cs = new GZipStream(sr, CompressionMode.Decompress))
                using (StreamReader streamReader = new StreamReader(cs, Encoding))
                    json = streamReader.ReadToEnd();
                var manifest = JsonMain.FromJsonStr<TCachedType>(json);
                // The logged size is in thousands of JSON characters, not compressed bytes: 51200
                // characters print as 50.
                Log.InfoFormat("Loaded cached data: {0} ({1:0.##}KCh, \"{2}\")", fileName, json.Length / 1024d, info.Hash);
                // Changes the entry object held in the caller's index list; StaticDataCache ranks
                // entries by this value for eviction.
                info.LastAccessTime = DateTime.UtcNow;
                return manifest;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Error on loading cached data: {0} (\"{1}\")", fileName, info.Hash), ex);
                DeleteFile(fullName);
                throw;
            }
        }

        protected CacheInfo SaveData(string hash, TCachedType data)
        {
            DateTime currentDateTime = DateTime.UtcNow;
            // For example, the format "static-{0}.dat" gives a name like static-<ticks>.dat.
            string fileName = string.Format(DataFileNameFormat, currentDateTime.Ticks);
            string fullName = _path + fileName;

            try
            {
                // FileMode.Create truncates any existing file with the same name. The using blocks
                // close the writer, which flushes the compressed data, before the CacheInfo is
                // built.
                using (FileStream sw = File.Open(fullName, FileMode.Create))
                using (GZipStream cs = new GZipStream(sw, CompressionMode.Compress))
                using (StreamWriter streamWriter = new StreamWriter(cs, Encoding))
                {
                    string json = JsonMain.ToJsonStr(data);
                    streamWriter.Write(json);
                    Log.InfoFormat("Saved data cache: {0} ({1:0.##}KCh, \"{2}\")", fileName, json.Length / 1024d, hash);
                }
                return new CacheInfo
                       {
                           FileName = fileName,
                           Hash = hash,
                           CreationTime = currentDateTime,
                           LastAccessTime = currentDateTime,
                           ClientVersion = _clientVersion
                       };
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Error on saving data cache: {0} (\"{1}\")", fileName, hash), ex);
                DeleteFile(fullName);
            }
            // Reached only when writing failed.
            return null;
        }
    }
}

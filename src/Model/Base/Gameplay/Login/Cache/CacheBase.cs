/*
 * Keeps the shared on-disk index for file caches under Application.persistentDataPath. The index
 * is a JSON list of entries, each holding a data file name, a hash, the client major version, and
 * creation and last access times. Derived caches call LoadInfo and then DeleteOldVersions from
 * their constructor, so after that sequence _info holds a list even if the index file is missing,
 * unreadable or empty. Entries written by an older major version are dropped and their data files
 * deleted, and SaveInfo persists whichever list the caller passes. File errors are logged and
 * swallowed, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Dependencies.Build;
using Assets.Dependencies.Logging;
using Json;
using UnityEngine;

namespace Assets.Model.Base.Gameplay.Login.Cache
{
    public abstract class CacheBase
    {
        protected readonly ILog Log;
        protected string DataFileNameFormat;
        /// <summary>
        /// Directory prefix ending in a slash; file names are appended to it by plain string
        /// concatenation.
        /// </summary>
        protected readonly string _path;
        /// <summary>
        /// Holds only the major part of BuildSettings.ClientVersion. For example, "3.7.2" gives 3,
        /// so 3.x entries are kept and 2.x entries are removed by DeleteOldVersions.
        /// </summary>
        protected readonly int _clientVersion;
        /// <summary>
        /// The constructor always overwrites this initializer with its infoFileName argument.
        /// </summary>
        protected readonly string _infoFileName = "static.dat";
        protected Info _info;

        protected static readonly System.Text.Encoding Encoding = System.Text.Encoding.UTF8;

        protected CacheBase(string fileFormat, string infoFileName)
        {
            _infoFileName = infoFileName;
            Log = LogManager.GetLogger(GetType());
            DataFileNameFormat = fileFormat;
            _path = Application.persistentDataPath + "/";
            // Parse throws FormatException unless the build version is two or three dot-separated
            // integers, and that aborts construction of any cache.
            _clientVersion = Login.ClientVersion.Parse(BuildSettings.ClientVersion).Major;

            Log.Info("Path: " + _path);
        }

        protected void LoadInfo()
        {
            try
            {
                if (!File.Exists(_path + _infoFileName))
                {
                    Log.Info("Initialize info");
                    CreateInfo();
                }
                else
                {
                    string json = File.ReadAllText(_path + _infoFileName, Encoding);
                    _info = JsonMain.FromJsonStr<Info>(json);

                    // A file that parses to null, or to an object without an item list, is treated
                    // like a missing file and replaced in memory by an empty list; the file on
                    // disk is not rewritten here.
                    if (_info?.Items != null)
                    {
                        Log.InfoFormat("Loaded info: {0} items", _info.Items.Count);
                    }
                    else
                    {
                        Log.InfoFormat("Info is not loaded");
                        CreateInfo();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Unable to load info, empty info will be used", ex);
                CreateInfo();
            }
        }

        protected void SaveInfo(Info info)
        {
            try
            {
                File.WriteAllText(_path + _infoFileName, JsonMain.ToJsonStr(info), Encoding);
                Log.InfoFormat("Saved info: {0} items", info.Items.Count);
            }
            catch (Exception ex)
            {
                Log.Error("Unable to save info, changes will not be applied", ex);
            }
        }

        protected void CreateInfo()
        {
            _info = new Info {Items = new List<CacheInfo>()};
        }

        protected void DeleteOldVersions()
        {
            try
            {
                // Walks backwards so that RemoveAt does not shift entries not yet visited. An
                // exception stops the loop partway, and the entries already removed stay gone from
                // memory; the list is not saved here.
                for (int i = _info.Items.Count - 1; i >= 0; i--)
                {
                    var info = _info.Items[i];
                    if (info.ClientVersion >= _clientVersion)
                        continue;
                    _info.Items.RemoveAt(i);
                    DeleteFile(_path + info.FileName);
                    Log.InfoFormat("Deleted file with old version. [Name: {0}, Version: {1}]", info.FileName, info.ClientVersion);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error on old version delete", ex);
            }
        }

        /// <summary>
        /// Failures are only logged, so callers carry on even when the file stays on disk.
        /// </summary>
        protected void DeleteFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception ex)
            {
                Log.Warn("Unable to delete file: " + path, ex);
            }
        }

        #region Nested types

        protected class Info
        {
            /// <summary>
            /// Short JSON keys as stored in the index file; changing a key changes the file format
            /// that LoadInfo reads back.
            /// </summary>
            [Json.Json("l")]
            public List<CacheInfo> Items;
        }

        protected class CacheInfo
        {
            [Json.Json("n")]
            public string FileName;
            [Json.Json("h")]
            public string Hash;
            [Json.Json("v")]
            public int ClientVersion;
            [Json.Json("c")]
            public DateTime CreationTime;
            [Json.Json("a")]
            public DateTime LastAccessTime;
        }

        #endregion
    }
}

/*
 * Stores client log records as JSON lines in the app's persistent data folder and hands them out
 * as a batch for sending. LogRecord stamps a record and appends it to the main file, or to a temp
 * file while a batch is out or the model is inactive. FlushLogs later moves the temp file into the
 * main file and fills in missing ids. AcquireLogs reads the whole main file and marks a batch as
 * sending. Release clears that mark, may delete the main file, then flushes. After each write the
 * main file is trimmed by a tenth once it reaches 1 MB, and the counters are saved to an info
 * file. Initialize sets the paths, so it must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Assets.Dependencies.Build;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Logging.Records;
using Assets.Model.Base.Network.GameServer;
using Json;
using UnityEngine;

namespace Assets.Model.Base.Common.Logging
{
    public class LogServiceManager
    {
        /// <summary>
        /// 1024*1024 = 1,048,576 bytes; TryShrink trims once the main file reaches this size.
        /// </summary>
        private const long MaxFileSize = 1024*1024; //1mb

        private string _logsFilePath;
        private string _tempLogsFilePath;
        private string _infoFilePath;

        private bool _logsSending;
        /// <summary>
        /// 1 means reachable and 0 unreachable; it is an int so Interlocked can switch it
        /// atomically.
        /// </summary>
        private int _networkAvailable;
        /// <summary>
        /// A running counter added to each record id; it is saved in the info file so ids keep
        /// counting up after a restart.
        /// </summary>
        private long _lastRecordId;

        public LogServiceManager()
        {

        }

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so every instance shares one lock over the files and the sending flag.
        /// </summary>
        private static readonly object SyncObject = new object();

        /// <summary>
        /// The earliest record since the main file was last removed; TryShrink does not move it
        /// forward.
        /// </summary>
        public ClientLogRecord RecordFirst { get; private set; }
        public int RecordsSkipped { get; private set; }

        public void Initialize()
        {
            _logsFilePath = Path.Combine(Application.persistentDataPath, "logs.dat");
            _infoFilePath = Path.Combine(Application.persistentDataPath, "logsInfo.dat");
            _tempLogsFilePath = Path.Combine(Application.persistentDataPath, "tempLogs.dat");

            _networkAvailable = 1;
            LoadInfo();
        }

        public void LogStartNetworkUnreachable()
        {
            // Switches 1 to 0 atomically, so repeated reports during one outage write a single
            // start record; LogEndNetworkUnreachable mirrors this from 0 to 1.
            if (Interlocked.CompareExchange(ref _networkAvailable, 0, 1) != 1)
                return;

            LogRecord(ClientLogRecord.FromNetworkErrorStart(GetCurrentTime()));
        }

        public void LogEndNetworkUnreachable()
        {
            if (Interlocked.CompareExchange(ref _networkAvailable, 1, 0) != 0)
                return;

            LogRecord(ClientLogRecord.FromNetworkErrorEnd(GetCurrentTime()));
        }

        public void LogRecord(ClientLogRecord record)
        {
            if (AppModel.Settings.LogService == null || !AppModel.Settings.LogService.IsEnabled)
                return;

            try
            {
                lock (SyncObject)
                {
                    // When the model is inactive, BuildRecord sets only the time; FlushLogs fills
                    // in the id later.
                    BuildRecord(record);

                    if (RecordFirst == null)
                    {
                        RecordFirst = record;
                    }

                    var filePath = _logsFilePath;
                    // While a batch is out, new records go to the temp file, so the main file
                    // still holds exactly what AcquireLogs returned and Release(true) deletes only
                    // that.
                    if (_logsSending || !AppModel.IsActive)
                    {
                        filePath = _tempLogsFilePath;
                        Log.Info("Log is sending or model not active. Log will be writed in temp file.");
                    }

                    using (var fs = File.Open(filePath, FileMode.Append))
                    using (var sw = new StreamWriter(fs, Encoding.UTF8))
                    {
                        sw.WriteLine(JsonMain.ToJsonStr(record, false));
                    }

                    // Shrinking before SaveInfo means the new RecordsSkipped value is saved too.
                    TryShrink();
                    SaveInfo();
                }
            }
            catch (Exception e)
            {
                Log.Error("LogRecord() exception", e);
            }
        }

        public List<ClientLogRecord> AcquireLogs()
        {
            if (AppModel.Settings.LogService == null || !AppModel.Settings.LogService.IsEnabled)
                return null;

            try
            {
                lock (SyncObject)
                {
                    if (!File.Exists(_logsFilePath))
                        return null;

                    if (_logsSending)
                    {
                        Log.Info("Log is sending. Null will be reterned.");
                        return null;
                    }

                    var logs = new List<ClientLogRecord>();

                    using (var fs = File.Open(_logsFilePath, FileMode.Open))
                    using (var sr = new StreamReader(fs))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            // A line that fails to parse throws; the catch below returns null and
                            // leaves the sending flag unset.
                            logs.Add(JsonMain.FromJsonStr<ClientLogRecord>(line, false));
                        }
                    }

                    // An empty file returns null without setting the flag, so no Release is
                    // needed.
                    if (logs.Count == 0)
                        return null;

                    // Until Release, LogRecord writes to the temp file and AcquireLogs returns
                    // null.
                    _logsSending = true;
                    return logs;
                }
            }
            catch (Exception e)
            {
                Log.Error("GetLogs() exception", e);
                return null;
            }
        }

        public void Release(bool removeLogs)
        {
            if (AppModel.Settings.LogService == null || !AppModel.Settings.LogService.IsEnabled)
                return;

            lock (SyncObject)
            {
                _logsSending = false;

                if (removeLogs)
                {
                    // removeLogs is true once a batch has been delivered; with false the main file
                    // stays for another try, and temp records are appended after it.
                    RemoveLogs();
                }

                // Moves any records written to the temp file while the batch was out into the main
                // file.
                FlushLogs();
            }
        }

        private void RemoveLogs()
        {
            try
            {
                // The counters restart because the next main file begins empty.
                RecordFirst = null;
                RecordsSkipped = 0;
                File.Delete(_logsFilePath);
            }
            catch (Exception e)
            {
                Log.Error("SendLogs() exception", e);
            }
        }

        public void FlushLogs()
        {
            // Needs an active model because BuildLogId reads the user id and the server cluster.
            if (!AppModel.IsActive || AppModel.Settings.LogService == null || !AppModel.Settings.LogService.IsEnabled)
                return;

            try
            {
                lock (SyncObject)
                {
                    if (_logsSending || !File.Exists(_tempLogsFilePath))
                        return;

                    var total = 0;
                    using (var fsTemp = File.Open(_tempLogsFilePath, FileMode.Open))
                    using (var fs = File.Open(_logsFilePath, FileMode.Append))
                    using (var srTemp = new StreamReader(fsTemp, Encoding.UTF8))
                    using (var swLogs = new StreamWriter(fs, Encoding.UTF8))
                    {
                        string line;
                        while ((line = srTemp.ReadLine()) != null)
                        {
                            var record = JsonMain.FromJsonStr<ClientLogRecord>(line, false);
                            // Records written while the model was inactive get ids here, in the
                            // order they appear in the temp file.
                            if (record.Id == null)
                            {
                                record.Id = BuildLogId();
                            }
                            if (record.UserSocialId == null && AppModel.Settings.SocialUser != null)
                            {
                                record.UserSocialId = AppModel.Settings.SocialUser.Data.SocialId;
                            }

                            if (RecordFirst == null)
                            {
                                RecordFirst = record;
                            }

                            swLogs.WriteLine(JsonMain.ToJsonStr(record, false));
                            total++;
                        }
                    }

                    // The temp file is deleted only after every line has been copied; an exception
                    // first leaves it in place for the next flush.
                    File.Delete(_tempLogsFilePath);
                    Log.InfoFormat("Logs moved from temp file. [Count = {0}]", total);

                    TryShrink();
                    SaveInfo();
                }
            }
            catch (Exception e)
            {
                Log.Error("LogRecordS() exception", e);
            }
        }

        private void LoadInfo()
        {
            try
            {
                // Without an info file the defaults stay: no first record, 0 skipped, and ids
                // counting from 0.
                if (!File.Exists(_infoFilePath))
                    return;

                var info = JsonMain.FromJsonStr<Info>(File.ReadAllText(_infoFilePath), false);
                RecordFirst = info.RecordFirst;
                RecordsSkipped = info.RecordsSkipped;
                _lastRecordId = info.LastRecordId;
            }
            catch (Exception e)
            {
                Log.Error("LoadInfo() exception", e);
            }
        }

        private void SaveInfo()
        {
            try
            {
                var info = new Info
                {
                    RecordFirst = RecordFirst,
                    RecordsSkipped = RecordsSkipped,
                    LastRecordId = _lastRecordId
                };
                File.WriteAllText(_infoFilePath, JsonMain.ToJsonStr(info, false));
            }
            catch (Exception e)
            {
                Log.Error("SaveInfo() exception", e);
            }
        }

        private void TryShrink()
        {
            if (!File.Exists(_logsFilePath))
                return;

            var fileInfo = new FileInfo(_logsFilePath);
            if (fileInfo.Length < MaxFileSize)
                return;

            var lines = File.ReadAllLines(_logsFilePath);
            // Integer division: 1000 lines drop the oldest 100 and keep 900, while fewer than 10
            // lines drop none but still rewrite the file.
            var count = lines.Length/10;
            using (var fs = File.Create(_logsFilePath))
            using (var swLogs = new StreamWriter(fs, Encoding.UTF8))
            {
                for (int i = count; i < lines.Length; i++)
                {
                    swLogs.WriteLine(lines[i]);
                }
            }
            RecordsSkipped += count;
            Log.InfoFormat("Logs shrinked. [Count = {0}]", count);
        }

        private void BuildRecord(ClientLogRecord record)
        {
            record.Time = GetCurrentTime();
            if (AppModel.IsActive)
            {
                record.Id = BuildLogId();
                record.UserId = AppModel.UserId;
                if (AppModel.Settings.SocialUser != null)
                {
                    record.UserSocialId = AppModel.Settings.SocialUser.Data.SocialId;
                }
            }
        }

        private string BuildLogId()
        {
            // For example "app_cluster_42_7", after which the counter is 8; the post-increment
            // means the first id ever uses 0.
            return string.Format("{0}_{1}_{2}_{3}",
                BuildSettings.ApplicationId,
                AppModel.Settings.GameServer.Cluster.Id,
                AppModel.UserId,
                _lastRecordId++);
        }

        private static DateTime GetCurrentTime()
        {
            // Uses server time when the model is active and device UTC otherwise, so records
            // written while inactive use the device clock.
            return AppModel.IsActive ? AppModel.ServerTime.UtcNow : DateTime.UtcNow;
        }

        /// <summary>
        /// The saved state between runs, mapped to one-letter JSON keys.
        /// </summary>
        private class Info
        {
            [Json("t")]
            public ClientLogRecord RecordFirst;
            [Json("c")]
            public int RecordsSkipped;
            [Json("l")]
            public long LastRecordId;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Build;
using Assets.Dependencies.Logging;
using Assets.Dependencies.Social.GameCenter;

namespace Assets.Model.Base.Common.SocialInteraction
{
    /// <summary>
    /// Wraps GameCenterPlugin: login state, leaderboard scores, and achievement progress. A cache
    /// keeps unchanged progress from being sent twice.
    /// </summary>
    public class GameCenterManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const int AppearanceLevel = 3;

        private const string AvaliableFlagKey = "GameCenterManager_AvaliableFlagKey";

        /// <summary>
        /// Written by the plugin's login callback and read by the report methods. volatile makes
        /// the latest value visible to them.
        /// </summary>
        private volatile bool _isAuthenticated;

        private readonly Dictionary<string, int> _achievementsCache = new Dictionary<string, int>();

        /// <summary>
        /// Maps the caller's board numbers 0 to 4 to the board ids from build settings.
        /// </summary>
        private readonly Dictionary<int, string> _boardIds;

        public GameCenterManager()
        {
            _boardIds = new Dictionary<int, string>
                {
                    { 0, BuildSettings.GameCenterBoardsAttack },
                    { 1, BuildSettings.GameCenterBoardsDefence },
                    { 2, BuildSettings.GameCenterBoardsRobbery },
                    { 3, BuildSettings.GameCenterBoardsRaidLocation },
                    { 4, BuildSettings.GameCenterBoardsExperience }
                };
        }

        public bool IsAuthenticated
        {
            get { return _isAuthenticated; }
        }

        public bool IsAvaliable
        {
            get
            {
                return AppModel.Settings.Local.GetInt(AvaliableFlagKey) > 0;
            }
            set
            {
                // Persisted as 1 or 0 and saved at once, so it survives restarts.
                AppModel.Settings.Local.SetInt(AvaliableFlagKey, value ? 1 : 0);
                AppModel.Settings.Local.Save();
            }
        }

        public void Login()
        {
            GameCenterPlugin.Login(success =>
                {
                    if(success)
                    {
                        _isAuthenticated = true;
                        Log.InfoFormat("GameCenter auth success: [UserId={0}] [Name={1}]",
                            GameCenterPlugin.GetUserId(), GameCenterPlugin.GetUserName());
                    }
                    else
                    {
                        _isAuthenticated = false;
                        Log.Warn("GameCenter auth failed!");
                    }
                });
        }

        public void ReportScore(Dictionary<int, Int64> scores)
        {
            if (!IsAuthenticated)
            {
                return;
            }
            // Every key must be 0 to 4. Any other key makes the dictionary lookup throw, and
            // nothing is reported.
            var scoresToReport = scores.ToDictionary(pair => _boardIds[pair.Key], pair => pair.Value);
            GameCenterPlugin.ReportScore(scoresToReport, success =>
                {
                    if (!success)
                    {
                        Log.WarnFormat("GameCenter: Some raiting reporting failed");
                    }
                });
        }

        public void ReportAchievement(Dictionary<string, int> achievementsProgress)
        {
            if (!IsAuthenticated)
            {
                return;
            }

            if (achievementsProgress == null ||
                achievementsProgress.Count == 0)
            {
                return;
            }

            // Drops entries whose progress equals the last value sent. These removals change the
            // caller's dictionary.
            lock(_achievementsCache)
            {
                foreach(var pair in _achievementsCache)
                {
                    int progress;
                    if(achievementsProgress.TryGetValue(pair.Key, out progress))
                    {
                        if(progress == pair.Value)
                        {
                            achievementsProgress.Remove(pair.Key);
                        }
                    }
                }
                // The cache takes the new values before the report goes out. A failed report
                // removes its key, so the same value is sent again next time.
                foreach(var pair in achievementsProgress)
                {
                    _achievementsCache[pair.Key] = pair.Value;
                }
            }
            // When every entry was unchanged, nothing is dispatched.
            if(achievementsProgress.Count == 0)
            {
                return;
            }
            //delegate to main thread because of bulk request
            AppModel.MainThread.DispatchOrEnqueue("SocialManager_GameCenterManager_ReportAchievement", () =>
                {
                    foreach(var pair in achievementsProgress)
                    {
                        Log.InfoFormat("Report GC achievement: [AchievementKey={0}] [Progress={1}]",
                            pair.Key, pair.Value);
                    }
                    // Select is lazy: the infos are built only when the plugin enumerates them.
                    var progress = achievementsProgress.Select(pair =>
                    {
                        var info = new GameCenterPlugin.AchievementProgress
                        {
                            Key = pair.Key,
                            Progress = pair.Value,
                            ResultCallback = success =>
                                {
                                    if (success)
                                    {
                                        return;
                                    }
                                    Log.WarnFormat("Achievement reporting failed: [AchievementKey={0}] [Progress={1}]",
                                        pair.Key, pair.Value);
                                    // The callback may run outside the lock taken above, so it
                                    // takes the same lock before touching the cache.
                                    lock (_achievementsCache)
                                    {
                                        _achievementsCache.Remove(pair.Key);
                                    }
                                }
                        };
                        return info;
                    });
                    GameCenterPlugin.ReportAchievements(progress);
                });
        }

        public void ShowAchievements()
        {
            if (!IsAuthenticated)
            {
                return;
            }
            //delegate to main thread because of presentation interaction
            AppModel.MainThread.DispatchOrEnqueue("SocialManager_GameCenterManager_ShowAchievement", GameCenterPlugin.ShowAchievements);
        }

        public void Clear()
        {
            // After clearing, every value reported next is sent again, even if unchanged.
            lock(_achievementsCache)
            {
                _achievementsCache.Clear();
            }
        }
    }
}

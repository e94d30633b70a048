/*
 * Wraps the Google Play Games plugin for login state, leaderboard scores and achievements. Init
 * registers a callback for sign-outs made in the native UI. TryLogin and ForceLogin both start a
 * login whose result goes through LoginCallback, which sets IsAuthenticated, and each real change
 * of that flag raises OnLoginStatusChaged. Score and achievement reports are dropped without
 * notice while not authenticated. Achievement progress already sent is remembered in a locked
 * cache so unchanged values are not sent again, and a logout empties that cache.
 */
#region using

using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Build;
using Assets.Dependencies.Logging;
using Assets.Dependencies.Social.GooglePlayGames;
using Assets.Model.Base.Common.Events;

#endregion

namespace Assets.Model.Base.Common.SocialInteraction
{
    public class GooglePlayManager
    {        
        /// <summary>
        /// Queued only when IsAuthenticated actually flips, so repeated logins or logouts with the
        /// same result raise nothing.
        /// </summary>
        public UserEvent OnLoginStatusChaged = new UserEvent("GooglePlayManager.OnLoginStatusChaged");

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Volatile so each read sees the latest value written by the login or logout paths,
        /// whatever thread they run on.
        /// </summary>
        private volatile bool _isAuthenticated;

        /// <summary>
        /// Maps each SocialManager.Boadrs value, as an int, to the leaderboard id from build
        /// settings; ReportScore looks boards up here.
        /// </summary>
        private readonly Dictionary<int, string> _boardIds;

        public GooglePlayManager()
        {
            _boardIds = new Dictionary<int, string>
                {
                    { (int) SocialManager.Boadrs.Attack, BuildSettings.GooglePlayBoardsAttack },
                    { (int) SocialManager.Boadrs.Defence, BuildSettings.GooglePlayBoardsDefence },
                    { (int) SocialManager.Boadrs.Robbery, BuildSettings.GooglePlayBoardsRobbery },
                    { (int) SocialManager.Boadrs.RaidLocation, BuildSettings.GooglePlayBoardsRaidLocation },
                    { (int) SocialManager.Boadrs.Experience, BuildSettings.GooglePlayBoardsExperience }
                };
        }

        public bool IsSupported { get { return GoogleGamesPlugin.IsActive; } }

        public bool IsAuthenticated
        {
            get { return _isAuthenticated; }
            private set
            {
                // Returning early keeps the change event from firing when the flag is set to the
                // value it already has.
                if (_isAuthenticated == value)
                    return;

                _isAuthenticated = value;
                OnLoginStatusChaged.Enqueue();
            }
        }

        public void Init()
        {
            // The callback passed here runs on sign-outs made from the native UI and clears state
            // the same way Logout does.
            GoogleGamesPlugin.Init(InternalLogoutCallback);
        }

        public void TryLogin()
        {
            // The first argument, false here and true in ForceLogin, is the only difference
            // between the two logins; both end in LoginCallback.
            GoogleGamesPlugin.Login(false, LoginCallback);
        }

        public void ForceLogin(Action<bool, bool> callback)
        {
            GoogleGamesPlugin.Login(true, (success, granted) =>
            {
                // State is updated before the caller's callback runs, so the callback already sees
                // the new IsAuthenticated value.
                LoginCallback(success, granted);
                if (callback != null) callback(success, granted);
            });
        }

        public void Logout()
        {
            GoogleGamesPlugin.Logout();
            // Local state is cleared right after asking the plugin to log out, without waiting for
            // any plugin callback.
            OnLogout();
        }

        public void ShowAchievements()
        {
            if (IsAuthenticated)
                GoogleGamesPlugin.ShowAchievements();
        }

        public void ReportScore(Dictionary<int, long> scores)
        {
            if (!IsAuthenticated)
                return;

            // Every key must be one of the five board values in _boardIds; an unknown key makes
            // the indexer throw KeyNotFoundException partway through the loop.
            foreach (var row in scores)
                GoogleGamesPlugin.ReportRaiting(_boardIds[row.Key], row.Value);
        }

        /// <summary>
        /// Last progress sent per achievement key; guarded by locking on itself and emptied by
        /// Clear on logout.
        /// </summary>
        readonly Dictionary<string, int> _achievementsCache = new Dictionary<string, int>();
        public void ReportAchievement(Dictionary<string, int> achievementsProgress)
        {
            if (!IsAuthenticated)
                return;

            if (achievementsProgress == null || achievementsProgress.Count == 0)
                return;

            // Entries equal to the cached value are removed from the caller's own dictionary.
            // Example: cache {a:50} and input {a:50, b:10} leave input {b:10}, the cache becomes
            // {a:50, b:10}, and only b is reported.
            lock (_achievementsCache)
            {
                foreach (var achiv in _achievementsCache)
                {
                    int progress;
                    if (achievementsProgress.TryGetValue(achiv.Key, out progress))
                    {
                        if (progress == achiv.Value)
                            achievementsProgress.Remove(achiv.Key);
                    }
                }
                foreach (var achiv in achievementsProgress)
                    _achievementsCache[achiv.Key] = achiv.Value;
            }

            // If every entry was unchanged, there is nothing to dispatch.
            if (achievementsProgress.Count == 0)
                return;

            // Logging and plugin calls are handed to the main-thread dispatcher instead of running
            // here.
            AppModel.MainThread.DispatchOrEnqueue("SocialManager_GooglePlayGamesManager_ReportAchievement", () =>
            {
                foreach (var achiv in achievementsProgress)
                {
                    Log.InfoFormat("Report GooglePlay achievement: [AchievementKey={0}] [Progress={1}]", achiv.Key, achiv.Value);
                    GoogleGamesPlugin.ReportAchievements(achiv.Key, achiv.Value);
                }
            });
        }

        public void Clear()
        {
            lock (_achievementsCache)
            {
                _achievementsCache.Clear();
            }
        }

        void LoginCallback(bool success, bool granted)
        {
            if (success)
            {
                Log.InfoFormat("GooglePlayGames auth success: [UserName={0}]", GoogleGamesPlugin.AccountName);
                IsAuthenticated = true;
            }
            else
            {
                // Both failure branches set the flag to false; they differ only in the logged
                // warning.
                if (granted == false)
                {
                    Log.Warn("GooglePlayGames auth failed! Not granted!");
                    IsAuthenticated = false;
                }
                else
                {
                    Log.Warn("GooglePlayGames auth failed!");
                    IsAuthenticated = false;
                }
            }
        }

        void OnLogout()
        {
            // Emptying the cache means that after the next login all achievement progress is
            // reported again instead of being treated as unchanged.
            Clear();
            IsAuthenticated = false;
        }

        void InternalLogoutCallback()
        {
            Log.Info("GooglePlayGames logount via native UI");
            OnLogout();
        }
    }
}

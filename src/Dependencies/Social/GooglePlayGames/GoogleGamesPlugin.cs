using System;

namespace Assets.Dependencies.Social.GooglePlayGames
{
    /// <summary>
    /// Google Play Games services are not part of this build: the plugin is inactive, sign-in
    /// answers "not signed in" at once and nothing is reported.
    /// </summary>
    public static class GoogleGamesPlugin
    {
        public static bool IsActive
        {
            get { return false; }
        }

        public static string AccountName
        {
            get { return null; }
        }

        /// <summary>
        /// onLogout is for a sign-out from the native UI, which never happens here.
        /// </summary>
        public static void Init(Action onLogout)
        {
        }

        /// <summary>
        /// The callback gets success and whether the player granted access; here both are false.
        /// </summary>
        public static void Login(bool interactive, Action<bool, bool> callback)
        {
            if (callback != null)
            {
                callback(false, false);
            }
        }

        public static void Logout()
        {
        }

        public static void ShowAchievements()
        {
        }

        public static void ReportRaiting(string boardId, long score)
        {
        }

        public static void ReportAchievements(string achievementId, int progress)
        {
        }
    }
}

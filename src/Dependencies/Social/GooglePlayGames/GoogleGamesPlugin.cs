using System;

namespace Assets.Dependencies.Social.GooglePlayGames
{
    /// <summary>
    /// Stands in for the Google Play Games plug-in: active, sign-in signs in one local player at
    /// once (access granted) until Logout, and the scores and achievement progress reported are
    /// printed (nothing is sent anywhere).
    /// </summary>
    public static class GoogleGamesPlugin
    {
        private static bool _signedIn;

        public static bool IsActive
        {
            get { return true; }
        }

        public static string AccountName
        {
            get { return _signedIn ? "local.player@example.com" : null; }
        }

        /// <summary>
        /// onLogout is for a sign-out from the native UI, which never happens here.
        /// </summary>
        public static void Init(Action onLogout)
        {
        }

        /// <summary>
        /// The callback gets success and whether the player granted access.
        /// </summary>
        public static void Login(bool interactive, Action<bool, bool> callback)
        {
            _signedIn = true;
            if (callback != null)
            {
                callback(true, true);
            }
        }

        public static void Logout()
        {
            _signedIn = false;
        }

        public static void ShowAchievements()
        {
            Console.WriteLine("[GooglePlay] achievements shown");
        }

        public static void ReportRaiting(string boardId, long score)
        {
            Console.WriteLine("[GooglePlay] score " + boardId + " = " + score);
        }

        public static void ReportAchievements(string achievementId, int progress)
        {
            Console.WriteLine("[GooglePlay] achievement " + achievementId + " = " + progress + "%");
        }
    }
}

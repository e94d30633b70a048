using System;
using System.Collections.Generic;

namespace Assets.Dependencies.Social.GameCenter
{
    /// <summary>
    /// Game Center exists only on iOS devices, which this build does not run on: sign-in answers
    /// "not signed in" at once and nothing is reported.
    /// </summary>
    public static class GameCenterPlugin
    {
        public class AchievementProgress
        {
            public string Key;
            public int Progress;
            public Action<bool> ResultCallback;
        }

        public static void Login(Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }

        public static string GetUserId()
        {
            return null;
        }

        public static string GetUserName()
        {
            return null;
        }

        public static void ReportScore(Dictionary<string, long> scores, Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }

        public static void ReportAchievements(IEnumerable<AchievementProgress> progress)
        {
            foreach (var item in progress)
            {
                if (item.ResultCallback != null)
                {
                    item.ResultCallback(false);
                }
            }
        }

        public static void ShowAchievements()
        {
        }
    }
}

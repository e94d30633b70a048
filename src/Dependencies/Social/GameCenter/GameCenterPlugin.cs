/*
 * Sign-in state lives in one static flag that Login sets and nothing clears, so it lasts for the
 * rest of the process. GetUserId and GetUserName return null until Login has run. Every report
 * callback receives that flag, so reports made before Login tell their callbacks they failed.
 * ShowAchievements ignores the flag.
 */
using System;
using System.Collections.Generic;

namespace Assets.Dependencies.Social.GameCenter
{
    /// <summary>
    /// Stands in for the Game Center plug-in: sign-in signs in one local player at once, and the
    /// scores and achievement progress reported are printed (nothing is sent anywhere).
    /// </summary>
    public static class GameCenterPlugin
    {
        public class AchievementProgress
        {
            public string Key;
            public int Progress;
            public Action<bool> ResultCallback;
        }

        private static bool _signedIn;

        public static void Login(Action<bool> callback)
        {
            // Login always succeeds and runs synchronously: the callback runs before Login
            // returns, always with true.
            _signedIn = true;
            if (callback != null)
            {
                callback(true);
            }
        }

        public static string GetUserId()
        {
            return _signedIn ? "G:1" : null;
        }

        public static string GetUserName()
        {
            return _signedIn ? "Local Player" : null;
        }

        public static void ReportScore(Dictionary<string, long> scores, Action<bool> callback)
        {
            // A null scores dictionary throws here before any callback runs. An empty one prints
            // nothing and still calls back.
            foreach (var score in scores)
            {
                Console.WriteLine("[GameCenter] score " + score.Key + " = " + score.Value);
            }
            if (callback != null)
            {
                callback(_signedIn);
            }
        }

        public static void ReportAchievements(IEnumerable<AchievementProgress> progress)
        {
            foreach (var item in progress)
            {
                // Progress is printed with a percent sign, so 50 prints as 50%. Each item's
                // callback runs right after that item's line.
                Console.WriteLine("[GameCenter] achievement " + item.Key + " = " + item.Progress + "%");
                if (item.ResultCallback != null)
                {
                    item.ResultCallback(_signedIn);
                }
            }
        }

        public static void ShowAchievements()
        {
            Console.WriteLine("[GameCenter] achievements shown");
        }
    }
}

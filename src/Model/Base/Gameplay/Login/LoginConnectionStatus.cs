/*
 * Throttles login retries. Errors from the last five minutes are counted, and once more than three
 * remain, GetTimeout returns 30000 instead of 0. A success clears the count.
 */
using System;
using System.Collections.Generic;

namespace Assets.Model.Base.Gameplay.Login
{
    public static class LoginConnectionStatus
    {
        private const int MaxErrorsInRow = 3;
        private const int MaxTimeMinutes = 5;
        private const int Timeout = 30000;
        private static readonly List<DateTime> LastClicksTimes = new List<DateTime>();

        public static int GetTimeout()
        {
            lock(LastClicksTimes)
            {
                Clear();
                // Old entries are pruned first, so only recent errors count. For example, four
                // errors within five minutes give 30000, while three give 0.
                return LastClicksTimes.Count <= MaxErrorsInRow ? 0 : Timeout;
            }
        }
        public static void OnOk()
        {
            lock (LastClicksTimes)
            {
                LastClicksTimes.Clear();
            }
        }
        public static void OnError()
        {
            // Each method locks the list, so these calls can come from different threads.
            lock (LastClicksTimes)
            {
                Clear();
                LastClicksTimes.Add(DateTime.UtcNow);           
            }
        }
        private static void Clear()
        {
            LastClicksTimes.RemoveAll(d => d < DateTime.UtcNow - TimeSpan.FromMinutes(MaxTimeMinutes));
        }

    }
}

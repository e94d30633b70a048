/*
 * Forwards crash reports, username and breadcrumbs to the Android Crittercism client behind a
 * static flag. Init sets the flag from the device model, and every other method does nothing until
 * Init has enabled it.
 */
using System;

namespace Assets.Dependencies.Advertising.Crittercism
{
    public static class Crittercism
    {
        /// <summary>
        /// Stays false until Init runs, so calls made before Init are dropped.
        /// </summary>
        private static bool _enabled = false;
        private static readonly string[] DevicesWithoutCrittercism = new string[0];

        public static void Init(string model)
        {
            _enabled = IsEnabledCrittercism(model);
            if (!_enabled)
                return;
            CrittercismAndroid.Init(Build.BuildSettings.CrittercismAppClientId);
        }

        public static void LogHandledException(System.Exception e)
        {
            if (!_enabled)
                return;
            CrittercismAndroid.LogHandledException(e);
        }
        
        public static void SetUsername(string username)
        {
            if (!_enabled)
                return;
            CrittercismAndroid.SetUsername(username);
        }
        
        public static void LeaveBreadcrumb(string breadcrumb)
        {
            if (!_enabled)
                return;
            CrittercismAndroid.LeaveBreadcrumb(breadcrumb);
        }

        private static bool IsEnabledCrittercism(string model)
        {
            // A null or empty model is not checked against the list and counts as enabled.
            if (string.IsNullOrEmpty(model))
                return true;
            // Both sides are lowercased, so the match ignores case. The list is empty, so any
            // model passes.
            return !Array.Exists(DevicesWithoutCrittercism, (string badModel) => badModel.ToLower() == model.ToLower());
        }
    }
}

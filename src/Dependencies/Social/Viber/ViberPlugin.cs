using System;
using Assets.Dependencies.Social.Viber.Data;
using UnityEngine;

namespace Assets.Dependencies.Social.Viber
{
    /// <summary>
    /// Viber sign-in through the native helper: it opens the Viber app for the permissions, and
    /// Viber hands the token back through the "vb" deep link, which DeepLinkManager passes to
    /// OnLoginFinished.
    /// </summary>
    public static class ViberPlugin
    {
        private const string AndroidJavaClass = "com.braredex.viber.ViberHelper";

        /// <summary>
        /// The editor has no Viber app; this says whether to act as if it had one.
        /// </summary>
        public static bool EnableInEditor;

        private static Action<string> _loginCallback;

        public static bool IsInstalled()
        {
            if (Application.isEditor)
            {
                return EnableInEditor;
            }
            using (var jc = new AndroidJavaClass(AndroidJavaClass))
            {
                return jc.CallStatic<bool>("isInstalled");
            }
        }

        /// <summary>
        /// The callback gets the token, or null at once when the Viber app could not be opened.
        /// </summary>
        public static void Login(ViberPermissions permissions, Action<string> callback)
        {
            _loginCallback = callback;
            bool started;
            using (var jc = new AndroidJavaClass(AndroidJavaClass))
            {
                started = jc.CallStatic<bool>("login", (int)permissions);
            }
            if (!started)
            {
                OnLoginFinished(null);
            }
        }

        /// <summary>
        /// Ends a pending login with the "token" parameter of the deep link; a link without one
        /// ends it with no token. A link with no pending login is ignored.
        /// </summary>
        public static void OnLoginFinished(string url)
        {
            var callback = _loginCallback;
            _loginCallback = null;
            if (callback != null)
            {
                callback(GetToken(url));
            }
        }

        private static string GetToken(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            var query = url.Substring(url.IndexOf('?') + 1);
            foreach (var pair in query.Split('&'))
            {
                if (pair.StartsWith("token="))
                {
                    return Uri.UnescapeDataString(pair.Substring("token=".Length));
                }
            }
            return null;
        }
    }
}

/*
 * Exposes static Weibo entry points for initialisation with an app key and secret, login, logout
 * and link sharing, plus two shared static flags, Inited and LoggedIn; login and sharing take an
 * optional callback of a success flag and a string.
 */
using System;
using Assets.Dependencies.Logging;
using UnityEngine;

namespace Assets.Dependencies.Social.Weibo
{
    public class WeiboPlugin : MonoBehaviour
    {
        public static bool Inited;
        public static bool LoggedIn;

        public static void Init(string appkey, string secretKey)
        {
        }

        public static void Login(Action<bool, string> callback = null)
        {
        }

        public static void Logout()
        {
        }

        public static void ShareLink(string text, Action<bool, string> callback = null)
        {
        }
    }
}

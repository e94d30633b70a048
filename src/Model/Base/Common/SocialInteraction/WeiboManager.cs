/*
 * Wraps the static WeiboPlugin. Init registers the app keys once, when CanUseWeibo allows it.
 * Login skips the plugin when a session already exists, and ShareLink logs in first when needed
 * before sharing a link.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Build;
using Assets.Dependencies.Logging;
using Assets.Dependencies.Social.Weibo;

namespace Assets.Model.Base.Common.SocialInteraction
{
    public class WeiboManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool Inited
        {
            get { return WeiboPlugin.Inited; }
        }

        public bool IsLoggedIn
        {
            get { return WeiboPlugin.LoggedIn; }
        }

        public void Init()
        {
            if (Inited || !CanUseWeibo())
                return;

            WeiboPlugin.Init(BuildSettings.WeiboAppKey, BuildSettings.WeiboAppSecretKey);
            Log.InfoFormat("Weibo.IsInited={0}", Inited);
        }

        public void Login(Action<bool, string> callback = null)
        {
            // With an existing session the callback is called at once with success and no error;
            // with a null callback that path does nothing.
            if (!IsLoggedIn)
                WeiboPlugin.Login(callback);
            else if (callback != null)
                callback(true, null);
        }

        public void Logout()
        {
            WeiboPlugin.Logout();
        }

        public void ShareLink(string description, Action<bool, string> callback = null)
        {
            // Returns without calling the callback when the plugin is not initialised.
            if (!Inited)
                return;

            try
            {
                if (IsLoggedIn)
                    WeiboPlugin.ShareLink(description, callback);
                else
                    Login(
                        (success, error) =>
                        {
                            if (success)
                                WeiboPlugin.ShareLink(description, callback);
                            else 
                            {
                                if (error == null)
                                    Log.Info("Weibo sharing. Cancelled by user");
                                else
                                    Log.Error(error); 
                            }
                        });
            }
            catch (Exception e)
            {
                Log.Error("Error at sharing link to weibo", e);
            }
            
        }

        private static bool CanUseWeibo()
        {
            return false;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Facebook.Unity;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook
{
    /// <summary>
    /// Sends app events through the Facebook SDK. Parameters are built on the calling thread, and
    /// the send runs on the main thread.
    /// </summary>
    public class FacebookTrackingManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static class FbCustomEvents
        {
            public const string AppInstall = "appInstall";
            public const string AppLaunch = "appLaunch";
            public const string PurchaseCancelled = "purchaseCancelled";
        }

        private static class FbCustomParameters
        {
            public const string UserId = "userId";
            public const string GoldMoneyCount = "goldMoneyCount";
        }

        /// <summary>
        /// Prefix for local-settings flags, one per event name, e.g. "FacebookManager.appInstall".
        /// </summary>
        private const string EventKeyPrefix = "FacebookManager.";

        public void LogAppInstall()
        {
            //delegate to main thread because of timeout interactions with Facebook
            AppModel.MainThread.DispatchOrEnqueue("FTM.LogAppInstall", () =>
                {
                    // true: install is sent only once, as long as its flag stays in local
                    // settings.
                    LogEvent(FbCustomEvents.AppInstall, true);
                });
        }

        public void LogAppLaunch()
        {
            //delegate to main thread because of timeout interactions with Facebook
            AppModel.MainThread.DispatchOrEnqueue("FTM.LogAppLaunch", () =>
            {
                LogEvent(FbCustomEvents.AppLaunch, false);
            });
        }

        public void LogCompleteRegistration(string method)
        {
            var parameters = new Dictionary<string, object> {{AppEventParameterName.RegistrationMethod, method}};
            //delegate to main thread because of timeout interactions with Facebook
            AppModel.MainThread.DispatchOrEnqueue("FTM.LogCompleteRegistration", () =>
            {
                LogEvent(AppEventName.CompletedRegistration, false, parameters);
            });
        }

        public void LogLevelAchieved(int level, string user)
        {
            var parameters = new Dictionary<string, object>
                {{FbCustomParameters.UserId, user}, {AppEventParameterName.Level, level}};
            //delegate to main thread because of timeout interactions with Facebook
            AppModel.MainThread.DispatchOrEnqueue("FTM.LogLevelAchieved", () =>
            {
                LogEvent(AppEventName.AchievedLevel, false, parameters);
            });
        }

        public void LogCompleteTutorial(string user)
        {
            var parameters = new Dictionary<string, object> { { FbCustomParameters.UserId, user } };
            //delegate to main thread because of timeout interactions with Facebook
            AppModel.MainThread.DispatchOrEnqueue("FTM.LogCompleteTutorial", () =>
            {
                LogEvent(AppEventName.CompletedTutorial, false, parameters);
            });
        }

        public void LogInitiateCheckout(string user, string productId, long goldMoneyCount)
        {
            var parameters = new Dictionary<string, object>
                {{FbCustomParameters.UserId, user}, {AppEventParameterName.ContentID, productId}, {FbCustomParameters.GoldMoneyCount, goldMoneyCount}};
            //delegate to main thread because of timeout interactions with Facebook
            AppModel.MainThread.DispatchOrEnqueue("FTM.LogInitiateCheckout", () =>
            {
                LogEvent(AppEventName.InitiatedCheckout, false, parameters);
            });
        }

        public void LogPurchase(string user, string productId, long goldMoneyCount)
        {
            var parameters = new Dictionary<string, object>
                {{FbCustomParameters.UserId, user}, {AppEventParameterName.ContentID, productId}, {FbCustomParameters.GoldMoneyCount, goldMoneyCount}};
            //delegate to main thread because of timeout interactions with Facebook
            AppModel.MainThread.DispatchOrEnqueue("FTM.LogPurchase", () =>
            {
                LogEvent(AppEventName.Purchased, false, parameters);
            });
        }

        public void LogPurchaseCancelled(string user)
        {
            var parameters = new Dictionary<string, object>
                {{FbCustomParameters.UserId, user}};
            //delegate to main thread because of timeout interactions with Facebook
            AppModel.MainThread.DispatchOrEnqueue("FTM.LogPurchaseCancelled", () =>
            {
                LogEvent(FbCustomEvents.PurchaseCancelled, false, parameters);
            });
        }

        private void LogEvent(string eventName, bool onlyFirst, Dictionary<string, object> parameters = null)
        {
            // Before the SDK is initialized, events are dropped, not queued. No flag is written,
            // so an install event is tried again on the next call.
            if (!FB.IsInitialized)
            {
                return;
            }
            if (string.IsNullOrEmpty(eventName))
            {
                Log.Error("FB event name is null or empty!");
                return;
            }
            var settings = AppModel.Settings.Local;
            var key = string.Format("{0}{1}", EventKeyPrefix, eventName);
            var exist = settings.IsExist(key);
            // The flag is written for every event but only checked when onlyFirst is set.
            if (exist)
            {
                if(onlyFirst)
                {
                    return;
                }
            }
            // Saved before the SDK call, so an install event whose send throws still counts as
            // sent and is not retried.
            settings.SetString(key, "true");
            settings.Save();

            try
            {
                // Exceptions are logged and swallowed so a failing send does not break the
                // main-thread dispatch.
                FB.LogAppEvent(eventName, parameters: parameters);
                Log.InfoFormat("Event [Name={0}] was tracked", eventName);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }
    }
}

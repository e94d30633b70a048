using System.Reflection;
using Assets.Dependencies.Build;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using UnityEngine;

namespace Assets.Dependencies.Support
{
    /// <summary>
    /// The fallback support desk (Helpshift) behind the in-game Kayako forms, and the rate-app
    /// alert state. The fallback desk is not part of this build, so its views only log.
    /// </summary>
    public class SupportManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string RateAlertDisabledKey = "SupportManager.RateAlertDisabled";
        private const string NegativeResultsKey = "SupportManager.NegativeResults";

        public void ShowConversation()
        {
            Log.Warn("The fallback support desk is not available: conversation not shown");
        }

        public void ShowFaqSection()
        {
            Log.Warn("The fallback support desk is not available: FAQ not shown");
        }

        /// <summary>
        /// Kept in the local settings, so it holds across launches.
        /// </summary>
        public void DoNotShowRateAlertAgain()
        {
            AppModel.Settings.Local.SetInt(RateAlertDisabledKey, 1);
            AppModel.Settings.Local.Save();
        }

        public void IncreaseNegativeResultsCounter()
        {
            var settings = AppModel.Settings.Local;
            settings.SetInt(NegativeResultsKey, settings.GetInt(NegativeResultsKey) + 1);
            settings.Save();
        }

        /// <summary>
        /// Opens the game's page in the store, the same address as the update prompt.
        /// </summary>
        public void OpenNativeStore()
        {
            Application.OpenURL(BuildSettings.UpdateUrl);
        }
    }
}

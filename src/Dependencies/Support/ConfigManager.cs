using System.Reflection;
using Assets.Dependencies.Build;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Common.Settings;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common;

namespace Assets.Dependencies.Support
{
    /// <summary>
    /// Developer settings: a forced login with given credentials and the choice of auth server.
    /// </summary>
    public class ConfigManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string DefaultLanguage { get; private set; }

        /// <summary>
        /// The credentials the ForceLoginPopup edits; never null after Init.
        /// </summary>
        public ForceLoginConfig ForceLoginConfig { get; private set; }

        /// <summary>
        /// True once a forced login has been stored as the current device user.
        /// </summary>
        public bool ForceLoggedIn { get; private set; }

        /// <summary>
        /// A forced login set in the app settings applies at once.
        /// </summary>
        public void Init(string defaultLanguage, ForceLoginConfig forceLogin)
        {
            DefaultLanguage = defaultLanguage;
            ForceLoginConfig = forceLogin ?? new ForceLoginConfig();
            ApplyForceLoginIfRequired();
        }

        /// <summary>
        /// Stores the configured credentials as the current device user of the configured cluster;
        /// false when they are incomplete.
        /// </summary>
        public bool ApplyForceLoginIfRequired()
        {
            var user = ForceLoginConfig.TryGetDeviceUser();
            if (user == null)
            {
                return false;
            }
            AppModel.Auth.SetDeviceUser(ForceLoginConfig.ClusterId, user, false);
            ForceLoggedIn = true;
            Log.InfoFormat("Forced login applied: [ClusterId={0}]", ForceLoginConfig.ClusterId);
            return true;
        }

        /// <summary>
        /// Switches to the auth server at the index of BuildSettings.AuthSettings and logs in anew.
        /// </summary>
        public void ChangeAuthServer(int index)
        {
            BuildSettings.AuthSettings.CurrentIndex = index;
            AppModel.Settings.AuthServer = new AuthServerSettings(BuildSettings.AuthSettings.Url);
            Log.InfoFormat("Auth server changed: [Name={0}] [Url={1}]", BuildSettings.AuthSettings.Name, BuildSettings.AuthSettings.Url);
            AppViewModel.Login.RequestRestart();
        }
    }
}

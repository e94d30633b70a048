/*
 * Holds the Viber session for the client: the access token and account info, two feature flags
 * kept in local settings, and the friend notes in Notes. Init reads the flags back from local
 * settings, and the SetConfig overloads overwrite them, either from explicit values or from
 * AppModel.Settings.Features. Login checks IsAvailableFeature and asks ViberPlugin for a token. It
 * then runs GetViberProfileCmd and, if that succeeds, GetViberUsersCmd, and reports the outcome
 * through the stored callback. AccountInfo is filled only by UpdateUser, and IsLoggedIn needs both
 * it and a token, so CreateCredentials returns null until both are present.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Dependencies.Social.Viber;
using Assets.Dependencies.Social.Viber.Data;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.SocialInteraction.Viber.Commands;
using Assets.Model.Base.Common.Threads;
using Assets.Model.Base.Gameplay.Login;
using JetBrains.Annotations;

namespace Assets.Model.Base.Common.SocialInteraction.Viber
{
    public class ViberManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const ViberPermissions Permissions = ViberPermissions.All;
        /// <summary>
        /// Init reads these keys back, so changing their text loses the flags saved under the old
        /// keys.
        /// </summary>
        private const string IsViberUserKey = "ViberManager.IsViberUseyKey";
        private const string IsAvailableFeatureKey = "ViberManager.IsAvailableFeatureKey";

        private bool _isViberUser;
        private bool _isAvailableFeature;

        [NotNull]
        public readonly ViberNoteManager Notes = new ViberNoteManager();
        private Action<bool, string> _loginCallback;

        public bool IsInstalled
        {
            get
            {
                return IsViberEnabled() && ViberPlugin.IsInstalled();
            }
        }

        public bool IsLoggedIn
        {
            get
            {
                // Login sets only the token, so UpdateUser must also have supplied AccountInfo
                // before this is true.
                return !string.IsNullOrEmpty(AcessToken) && AccountInfo != null;
            }
        }

        [CanBeNull]
        public ViberAccountInfo AccountInfo { get; private set; }

        [CanBeNull]
        public string AcessToken { get; private set; }

        [CanBeNull]
        public string ViberUserId { get; private set; }

        public DateTime? NextInvitationAvaliable { get; set; }

        public bool IsViberUser
        {
            get
            {
                return _isViberUser;
            }
            // The field changes at once, while writing 1 or 0 to local settings and saving it goes
            // through AppModel.MainThread.DispatchOrEnqueue rather than running inline.
            private set
            {
                this._isViberUser = value;
                AppModel.MainThread.DispatchOrEnqueue(
                    "ViberManager",
                    () => { AppModel.Settings.Local.SetInt(IsViberUserKey, !value ? 0 : 1); AppModel.Settings.Local.Save(); });
            }
        }

        public bool IsAvailableFeature
        {
            get
            {
                // The stored flag counts only when IsViberEnabled also returns true.
                return IsViberEnabled() && _isAvailableFeature;
            }
            private set
            {
                this._isAvailableFeature = value;
                AppModel.MainThread.DispatchOrEnqueue(
                    "ViberManager",
                    () => { 
                        AppModel.Settings.Local.SetInt(IsAvailableFeatureKey, !value ? 0 : 1);
                        AppModel.Settings.Local.Save();
                    });
            }
        }

        public void Init()
        {
            // Only a stored 1 counts as true, and any other value gives false; assigning through
            // the setters writes the values straight back to settings.
            IsViberUser = AppModel.Settings.Local.GetInt(IsViberUserKey) == 1;
            IsAvailableFeature = AppModel.Settings.Local.GetInt(IsAvailableFeatureKey) == 1;
        }

        public ViberCredentials CreateCredentials()
        {
            return IsLoggedIn ? new ViberCredentials(AccountInfo.Id, AcessToken) : null;
        }

        public void Login(Action<bool, string> callback)
        {
            // The callback is kept in a field so the nested command handlers can reach it; a
            // second Login before the first finishes replaces it, and both outcomes then go to the
            // newer callback.
            _loginCallback = callback;

            if (!IsAvailableFeature)
            {
                LoginCallback(false, Localizer.Instance.Localize("viber-error-noAvailable"));
                return;
            }

            ViberPlugin.Login(ViberPermissions.All, token =>
            {
                    Log.InfoFormat("Viber login finished [hasToken={0}]", !string.IsNullOrEmpty(token));

                    AcessToken = token;

                // Null, empty and the literal text "null" are all treated as a failed login.
                if (token == null || token.Equals(string.Empty) || token.Equals("null"))
                {
                    Log.Error("ViberPlugin.Login. Token is null");
                    LoginCallback(false, Localizer.Instance.Localize("viber-error-loginError"));
                    return;
                }

                Log.Info("ViberPlugin.Login. Token received");

                    GetViberProfileCmd cmd = new GetViberProfileCmd(token);
                    // The friend list is requested only after the profile fetch succeeds, and the
                    // final callback comes from that second command, so success is reported only
                    // when both succeed.
                    cmd.IfOk(viberWrappedCmd =>
                    {
                        GetViberUsersCmd friendsCmd = new GetViberUsersCmd();
                        friendsCmd.IfOk(serverWrappedCmd => LoginCallback(true)).IfError(serverWrappedCmd => LoginCallback(false)).Execute();

                        ViberUserId = viberWrappedCmd.Response.Dto.Id;
                    }).IfError(viberWrappedCmd =>
                    {
                        LoginCallback(false, Localizer.Instance.Localize("viber-error-loginError"));
                    }).Execute();
                
            });
        }
            
        public void Logout()
        {
            if (!IsLoggedIn)
                return;

            // Clearing these two ends IsLoggedIn, while Notes and ViberUserId are left as they
            // are.
            AcessToken = null;
            AccountInfo = null;

            Log.Info("Viber logout");
        }

        public void SetConfig(bool isViberUser, bool enabled)
        {
            IsViberUser = isViberUser;
            IsAvailableFeature = enabled;
        }

        /// <summary>
        /// This overload changes only IsAvailableFeature; it reads ViberLoginEnabled, treats
        /// missing Features as disabled and leaves IsViberUser untouched.
        /// </summary>
        public void SetConfig()
        {
            IsAvailableFeature = AppModel.Settings.Features != null && AppModel.Settings.Features.ViberLoginEnabled;
        }

        public void LoadFriends()
        {
            // Does nothing when not logged in, and the command result is not observed here.
            if (!IsLoggedIn) return;

            GetViberUsersCmd usersCmd = new GetViberUsersCmd();
            usersCmd.Execute();
        }

        public void UpdateUser(string id, string name, string photoId)
        {
            // An empty id is logged and ignored, so any existing AccountInfo stays in place.
            if (string.IsNullOrEmpty(id))
            {
                Log.Error("Empty viber id");
                return;
            }

            AccountInfo = new ViberAccountInfo { Id = id, Name = name, PhotoId = photoId };
        }

        public void Clear()
        {
            Notes.Clear();
        }

        /// <summary>
        /// Guards against Login never having supplied a callback; error stays null on the
        /// friend-list paths.
        /// </summary>
        private void LoginCallback(bool success, string error = null)
        {
            if (_loginCallback != null)
                _loginCallback(success, error);
        }

        private static bool IsViberEnabled()
        {
            return false;
        }
    }
}

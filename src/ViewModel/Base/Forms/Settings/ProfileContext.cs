/*
 * The profile tab of the settings form. On each refresh it works out from the current device
 * user's global credentials and the Facebook connection whether the player is signed in, approved
 * and linked. It then fills the name, email, hint and logout texts that the view binds to. Its
 * public handlers run what the player asks for: opening forms, getting server-issued links,
 * sending a confirmation email, and Facebook login and logout. Logout asks for confirmation first
 * and resets the other services only after the server accepts the logoff. It also enables its
 * nested Viber, Google Play Games and virality blocks.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Login.Commands;
using GetActionLinkCmd = Assets.Model.Base.Gameplay.Login.Commands.GetActionLinkCmd;
using SendConfirmationEmailCmd = Assets.Model.Base.Gameplay.Login.Commands.SendConfirmationEmailCmd;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Authorization;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.Virality;
using Assets.ViewModel.Base.Popups;
using UnityEngine;

namespace Assets.ViewModel.Base.Forms.Settings
{
    public class ProfileContext : RefreshableContext
    {
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Email = new StringProperty();

        public readonly StringProperty NotAuthorizedTextInfo = new StringProperty();
        public readonly BoolProperty IsAuthorized = new BoolProperty();
        public readonly BoolProperty IsApproved = new BoolProperty();
        public readonly BoolProperty IsLoginFromFacebookAndDortalinExists = new BoolProperty();
        public readonly BoolProperty IsAnyAuthorized = new BoolProperty();

        public readonly StringProperty LogoutInfoText = new StringProperty();
        public readonly ViberContext Viber = new ViberContext();
        public readonly GooglePlayGamesContext GooglePlayGames = new GooglePlayGamesContext();
        public readonly ViralityInfoTabContext ViralityBlock = new ViralityInfoTabContext();

        public readonly BoolProperty FacebookIsAuthenticated = new BoolProperty();
        public readonly WrapperProperty<bool> FacebookInited = new WrapperProperty<bool>(AppViewModel.Facebook.Inited);
        public readonly BoolProperty CanUseFacebook = new BoolProperty();

        /// <summary>
        /// The virality block is taken out of title mode before it is enabled. The other two blocks
        /// are enabled as they are.
        /// </summary>
        protected override void EnableChildren()
        {
            ViralityBlock.SetBlockTitlesMode(false);
            ((IContext)ViralityBlock).Enable();
            ((IContext)GooglePlayGames).Enable();
            ((IContext)Viber).Enable();
        }

        /// <summary>
        /// Only Facebook's logged-in and info-update events are registered with the subscriber
        /// here.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(AppViewModel.Facebook.LoggedInEvent);
            Subscriber.Enable(AppViewModel.Facebook.OnInfoUpdate);
        }

        protected override void Refresh(UserReadContext user)
        {
            var deviceUser = AppModel.Auth.GetCurrent();
            var authorized = deviceUser.GlobalCredentials != null;
            IsAuthorized.Set(authorized);
            // A player without global credentials always counts as approved. So the unapproved
            // state can appear only when credentials exist and the social data reports IsApproved
            // as false.
            IsApproved.Set(!authorized || user.RawSocialData.IsApproved);
            // This reads IsAuthorized right after it is set above, so the two lines must stay in
            // this order. Facebook alone is enough: authorized false with Facebook connected gives
            // true.
            IsAnyAuthorized.Set(IsAuthorized || AppViewModel.Facebook.IsConnected);
            if (IsAnyAuthorized)
            {
                // The name comes only from the Facebook social user. An account with global
                // credentials but no Facebook connection shows an empty name.
                Name.Set(!AppViewModel.Facebook.IsConnected ? string.Empty : AppModel.Settings.SocialUser.Data.FullName);
                // The null check is needed because IsAnyAuthorized can be true through Facebook
                // alone, with no global credentials.
                Email.Set(deviceUser.GlobalCredentials == null ? string.Empty : deviceUser.GlobalCredentials.Email);
                LogoutInfoText.SetLocalizedValue("forms-settings-logout_description_nonGuest");
            }
            else
                LogoutInfoText.SetLocalizedValue("forms-settings-logout_description_guest");
            // This runs last because it reads IsAuthorized.Value, which is set at the top of
            // Refresh.
            SetFacebookLoginInfo();
        }

        private void SetFacebookLoginInfo()
        {
            CanUseFacebook.Set(AppViewModel.Facebook.CanUse);
            FacebookIsAuthenticated.Set(AppViewModel.Facebook.IsConnected);
            // The flag is true only when all three hold: no global credentials, Facebook
            // connected, and a non-zero BraredexGlobalId. For example, authorized false, connected
            // true and id 0 gives false.
            IsLoginFromFacebookAndDortalinExists.Set(!IsAuthorized.Value&& FacebookIsAuthenticated.Value && AppModel.Settings.SocialUser.Data.BraredexGlobalId != 0);
            // This stores the key string itself, unlike LogoutInfoText, which goes through
            // SetLocalizedValue.
            NotAuthorizedTextInfo.Set(IsLoginFromFacebookAndDortalinExists ? "forms-settings-profile-fbLoginInfo" : "forms-settings-profile-info");
        }

        /// <summary>
        /// If the sector already has a logistics center, this opens the virality form on its info
        /// tab. Otherwise it takes a buying object of that building type and opens its building
        /// info form with the sector's target slot.
        /// </summary>
        public void OnInviteFriends()
        {
            UserRef<SceneObject> build;
            int? slotId;
            bool found;

            // Everything needed is copied out inside the using block, so both forms are opened
            // only after the read context is disposed.
            using (var user = AppModel.ReadUser())
            {
                var logisticsCenter = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdLogisticsCenter);
                found = logisticsCenter != null;
                if (!found)
                    logisticsCenter = user.Buying.GetBuyingObject(StaticData.GetObjectType(BuildingTypeId.BuildingIdLogisticsCenter));
                build = UserRef.Make(user, logisticsCenter);
                slotId = user.Sector.GetTargetSlot(BuildingTypeId.BuildingIdLogisticsCenter);
            }
            if (found)
                AppViewModel.Forms.Open(FormType.ViralityForm, new ViralityContext.State(ViralityContext.Tab.ViralityInfo));
            else
                AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(build) { SlotId = slotId });
        }
        public void OnChangeEmail()
        {
            // The link comes from the server, and the browser opens only when the command
            // succeeds. The callback reads the link from linkAction rather than from its argument.
            var linkAction = new GetActionLinkCmd(GetActionLinkCmd.LinkAction.ChangeEmail);
            linkAction.IfOk(cmd => Application.OpenURL(linkAction.Link)).Execute();
        }

        public void OnChangePassword()
        {
            var linkAction = new GetActionLinkCmd(GetActionLinkCmd.LinkAction.ChangePassword);
            linkAction.IfOk(cmd => Application.OpenURL(linkAction.Link)).Execute();
        }

        public void OnSendNewEmail()
        {
            var collAdvertCmd = new SendConfirmationEmailCmd();
            collAdvertCmd.IfOk(cmd => AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-profile-confirmationEmailSent"), DialogResult.Ok, true))
                .Execute();
        }

        /// <summary>
        /// Unlike OnLogout, this sends no LogoffCmd and logs out of no social service. It only
        /// requires interaction on the next login and restarts.
        /// </summary>
        public void OnLogoutWithoutLogout()
        {
            AppModel.Auth.Option = AuthOption.InteractionRequired;
            AppViewModel.Login.RequestRestart();
        }

        public void OnLogout()
        {
            var deviceUser = AppModel.Auth.GetCurrent();
            // With no device user there is nothing to confirm, so no dialog is shown.
            if (deviceUser == null)
                return;

            // The confirmation text differs for guest and non-guest accounts.
            var text = Localizer.Instance.Localize(deviceUser.IsGuest ? "popup-logoutConfirmation-text_guest" : "popup-logoutConfirmation-text_nonGuest");

            AppViewModel.Dialogs.OpenMessageBox(text, DialogResult.Ok | DialogResult.Cancel, true, result =>
            {
                if (result != DialogResult.Ok)
                    return;

                // Cancel, or a failed logoff command, leaves every service signed in. The logouts
                // below run only in the success callback.
                var cmd = new LogoffCmd();
                cmd.IfOk(_ =>
                {
                    AppViewModel.Viber.Logout();
                    AppViewModel.Facebook.Logout();
                    AppModel.Advertising.Logout();
                    // The option is set before RequestRestart so that the restart asks the player
                    // to log in.
                    AppModel.Auth.Option = AuthOption.InteractionRequired;
                    AppViewModel.Login.RequestRestart();
                });
                cmd.Execute();
            });
        }

        public void OnCreateAccount()
        {
            AppViewModel.Forms.Open(FormType.RegistrationForm);
        }

        public void OnSignIn()
        {
            // This opens the same login form as OnUserExistingAccount, but in login mode rather
            // than link mode.
            AppViewModel.Forms.Open(FormType.LoginForm, new LoginContext.State { ShowState = LoginContext.State.Operation.LoginWithAccount});
        }

        public void OnUserExistingAccount()
        {
            AppViewModel.Forms.Open(FormType.LoginForm, new LoginContext.State { ShowState = LoginContext.State.Operation.LinkAccount });
        }

        /// <summary>
        /// This is a confirmed logout from Facebook only. The game account and the other services
        /// are untouched.
        /// </summary>
        public void FacebookLogout()
        {
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-logoutConfirmation-facebookLogout"),
                DialogResult.Ok | DialogResult.Cancel, true, result =>
                {
                    if (result != DialogResult.Ok)
                        return;

                    AppViewModel.Facebook.Logout();
                });
        }

        public void FacebookLogIn()
        {
            AppViewModel.Facebook.LoginAndConnect();
        }
    }
}

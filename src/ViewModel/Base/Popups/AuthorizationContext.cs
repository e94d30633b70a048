/*
 * Drives the login popup, offering sign-in with email and password, Facebook or Viber, starting a
 * new game on a chosen cluster, or continuing with accounts already stored by AppModel.Auth. Each
 * login path stores an ExplicitLogin in AppModel.Auth and then asks the app to restart, through
 * AppViewModel.Login.RequestRestart or AppViewModel.Restart, so the login itself happens on the
 * restart. Set prefills the form from any existing ExplicitLogin and, when stored users exist,
 * shows a continue block whose single-user details load asynchronously. When several clusters or
 * users are possible, the server selection popup opens with a callback back into this class.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Login.Commands;
using AuthenticateCmd = Assets.Model.Base.Gameplay.Login.Commands.AuthenticateCmd;
using GetActionLinkCmd = Assets.Model.Base.Gameplay.Login.Commands.GetActionLinkCmd;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.Authorization;
using UnityEngine;

namespace Assets.ViewModel.Base.Popups
{
    public class AuthorizationContext : PopupContext<AuthorizationContext.State>
    {
        /// <summary>
        /// Hash taken from an existing ExplicitLogin; it is reused on login until the player edits
        /// the password field, which clears it.
        /// </summary>
        private string _passwordHash;

        public readonly IntProperty ShowMode = new IntProperty();
        public readonly StringProperty Email = new StringProperty();
        public readonly StringProperty Password = new StringProperty();

        public readonly BoolProperty IsAdditionalInfoAvaliable = new BoolProperty();
        public readonly StringProperty AdditionalInfoText = new StringProperty();

        public readonly BoolProperty IsContinueBlockAvaliable = new BoolProperty();
        public readonly BoolProperty IsContinueBlockUserAvaliable = new BoolProperty();
        public readonly BoolProperty IsContinueBlockUserInLoading = new BoolProperty();
        public readonly BoolProperty IsUserLoadingFailed = new BoolProperty();
        public readonly BoolProperty ContinueBlockUserHasFacebook = new BoolProperty();
        public readonly BoolProperty ContinueBlockUserHasBraredexId = new BoolProperty();
        public readonly BoolProperty ContinueBlockUserHasViber = new BoolProperty();
        public readonly UserNoteContext ContinueBlockUser = new UserNoteContext();
        public readonly StringProperty ContinueInfoText = new StringProperty();

        public readonly BoolProperty CanUseFacebok = new BoolProperty();

        public readonly BoolProperty ShowViberButton = new BoolProperty();

        public AuthorizationContext()
        {
        }

        #region Context

        protected override void Set()
        {
            Email.Set(GetEmail());
            _passwordHash = GetPasswordHash();
            // When a hash is already known, a fixed non-empty text fills the password box so the
            // field reads as filled and OnEnter's empty-password check passes; the hash itself
            // never goes into the field.
            Password.Set(!String.IsNullOrEmpty(_passwordHash) ? "fake_pass" : string.Empty);

            IsAdditionalInfoAvaliable.Set(true);
            AdditionalInfoText.SetLocalizedValue("forms-autorization-additionalLoginInfo");

            int usersCount = AppModel.Auth.GetUsersCount();

            if (usersCount > 0)
            {
                IsContinueBlockAvaliable.Set(true);

                string loginInfo;
                // Details of the stored user appear only when exactly one exists; with two or
                // more, only the several-users text is shown and the choice happens in the server
                // selection popup.
                bool isUserUnique = usersCount == 1;
                IsContinueBlockUserAvaliable.Set(isUserUnique);

                if (isUserUnique)
                {
                    LoadUserNote(AppModel.Auth.GetFirstBlock());
                    loginInfo = Localizer.Instance.Localize("forms-autorization-continueBlock_singleUser");
                }
                else
                {
                    loginInfo = Localizer.Instance.Localize("forms-autorization-continueBlock_severalUsers");
                }

                ContinueInfoText.Set(loginInfo);
            }

            CanUseFacebok.Set(AppViewModel.Facebook.CanUse);
            ShowViberButton.Set(AppViewModel.Viber.IsAvailable);

            // Any edit to the password drops the stored hash, so OnEnter hashes the newly typed
            // text instead.
            Password.OnChange += () => { _passwordHash = null; };

            AppModel.Advertising.ReportLoginScreen();

            // State can open the popup directly in the ID login mode; otherwise ShowMode is not
            // touched here.
            if (CurrentState != null && CurrentState.BraredexIdMode)
            {
                ShowMode.Set((int)Mode.LoginWithPlId);
            }
        }

        #endregion


        #region Commands

        public void OnEnter()
        {
            string errorText = null;

            // Checks stop at the first failure in this order: empty email, email failing
            // AuthenticateCmd.EmailRegex, then empty password; only that one message is shown.
            if (String.IsNullOrEmpty(Email.Value))
                errorText = Localizer.Instance.Localize("forms-registration-errorEmptyEmail");
            else if (!AuthenticateCmd.EmailRegex.IsMatch(Email.Value))
                errorText = Localizer.Instance.Localize("forms-registration-errorNotValidEmail");
            else if (String.IsNullOrEmpty(Password.Value))
                errorText = Localizer.Instance.Localize("forms-registration-errorEmptyPass");


            if (!string.IsNullOrEmpty(errorText))
            {
                AppViewModel.Dialogs.OpenMessageBox(errorText, DialogResult.Ok, true, null, null, null);
                return;
            }

            // Reuses the prefilled hash if it is still present, else hashes the typed password
            // with GetMd5Hash.
            var passwordHash = !String.IsNullOrEmpty(_passwordHash) ? _passwordHash : SignatureUtils.GetMd5Hash(Password.Value);

            AppModel.Auth.ExplicitLogin = ExplicitLogin.Global(Email.Value, passwordHash);
            // The advertising session is logged out before the restart request that applies the
            // new login.
            AppModel.Advertising.Logout();

            AppViewModel.Login.RequestRestart();
        }

        public void OnForgotPassword()
        {
            var linkCmd = new GetActionLinkCmd(GetActionLinkCmd.LinkAction.ForgotPassword);
            linkCmd.IfOk(cmd => Application.OpenURL(linkCmd.Link)).Execute();
        }

        public void OnNewGame()
        {
            var availableClusters = AppModel.Auth.GetClusters();

            // With exactly one cluster the selection popup is skipped; with a null list, no
            // clusters or several, all popups close and the player picks a cluster.
            if (availableClusters != null && availableClusters.Count == 1)
            {
                OnNewGameClusterSelected(availableClusters.FirstOrDefault());
            }
            else
            {
                AppViewModel.Popups.CloseAllPopups();
                AppViewModel.Popups.Open(PopupType.ServerSelectionPopup, new ServerSelectionPopupContext.State
                {
                    OnClusterSelect = OnNewGameClusterSelected,
                });

            }
        }

        public void OnContinueGame()
        {
            int userCount = AppModel.Auth.GetUsersCount();

            // With no stored users there is nothing to continue.
            if (userCount <= 0)
                return;

            if (userCount == 1)
            {
                ClusterBlock block = AppModel.Auth.GetFirstBlock();
                // A single stored user is continued directly on its block's cluster.
                AppModel.Auth.ExplicitLogin = ExplicitLogin.Cluster(block.Cluster.Id);

                AppViewModel.Login.RequestRestart();
            }
            else
            {
                AppViewModel.Popups.CloseAllPopups();
                AppViewModel.Popups.Open(PopupType.ServerSelectionPopup, new ServerSelectionPopupContext.State
                {
                    ViewState = ServerSelectionPopupContext.ViewState.Countinue,
                    OnClusterSelect = OnContinueClusterSelected,
                });
            }
        }

        public void OnFacebookLogin()
        {
            // Logs out of Facebook first so Login starts a fresh session; LoginWithFacebook is
            // passed as the callback that sets the login and restarts.
            AppViewModel.Facebook.Logout();
            AppViewModel.Facebook.Login(LoginWithFacebook);
        }

        public void OnViberLogin()
        {
            AppViewModel.Viber.Logout();
            AppViewModel.Viber.Login(LoginWithViber);
        }

        public void OnSupport()
        {
            AppViewModel.KayakoSupport.OpenSupportForm();
        }

        public void OnOpenLoginForm()
        {
            AppViewModel.Forms.Open(FormType.LoginForm, new LoginContext.State()
            {
                ShowState = LoginContext.State.Operation.LinkAccount
            });
            AppViewModel.Forms.Close();
        }

        public void OnBraredexLogin()
        {
            ShowMode.Set((int)Mode.LoginWithPlId);
        }

        public void OnBackClick()
        {
            if (CurrentState != null && CurrentState.BraredexIdMode)
            {
                // In ID mode, back abandons this login: the explicit login is cleared, the auth
                // option is chosen by whether AppModel.Auth still has a state, and the app
                // restarts.
                AppModel.Auth.ExplicitLogin = null;
                AppModel.Auth.Option = AppModel.Auth.HasState() ? AuthOption.InteractionRequired : AuthOption.Default;
                AppViewModel.Login.RequestRestart();
                return;
            }

            // Outside ID mode, back only returns the popup to the main view.
            ShowMode.Set((int)Mode.Main);
        }

        #endregion

        #region Internal

        private void LoginWithNewUser(int clusterId)
        {
            // Social and advertising sessions are logged out before the new-game login is stored.
            AppViewModel.Facebook.Logout();
            AppViewModel.Viber.Logout();
            AppModel.Advertising.Logout();

            AppModel.Auth.ExplicitLogin = ExplicitLogin.NewGame(clusterId);
            LoginWithNewUserEnding();
        }

        /// <summary>
        /// Overridable final step of a new game; by default it closes all popups and restarts
        /// through RestartAndContinue rather than a login restart request.
        /// </summary>
        protected virtual void LoginWithNewUserEnding()
        {
            AppViewModel.Popups.CloseAllPopups();
            AppViewModel.RestartAndContinue();
        }

        private static void LoginWithFacebook()
        {
            AppModel.Auth.ExplicitLogin = ExplicitLogin.Facebook();
            AppViewModel.Restart();
        }

        private static void LoginWithViber()
        {
            AppModel.Auth.ExplicitLogin = ExplicitLogin.Viber();
            AppViewModel.Restart();
        }

        private static String GetEmail()
        {
            var login = AppModel.Auth.ExplicitLogin;
            // A missing login or missing global credentials yield an empty string, never null.
            return login != null && login.GlobalCredentials != null ? login.GlobalCredentials.Email : string.Empty;
        }

        private static String GetPasswordHash()
        {
            var login = AppModel.Auth.ExplicitLogin;
            return login != null && login.GlobalCredentials != null ? login.GlobalCredentials.Password : string.Empty;
        }

        private void LoadUserNote(ClusterBlock block)
        {
            if (block == null)
                return;

            // Credential flags are set only for a non-guest account; Viber's flag is set only when
            // Viber is available, so otherwise it keeps its earlier value.
            if (block.NonGuest != null)
            {
                ContinueBlockUserHasFacebook.Set(block.NonGuest.FacebookCredentials != null);
                ContinueBlockUserHasBraredexId.Set(block.NonGuest.GlobalCredentials != null);

                if (AppViewModel.Viber.IsAvailable)
                {
                    ContinueBlockUserHasViber.Set(block.NonGuest.ViberCredentials != null);
                }
            }

            var user = block.GetUserByPriority();

            // Notes are requested for the priority user's social id on the block's cluster,
            // without the session and without an error popup; the loading flag brackets the
            // request and a failure sets IsUserLoadingFailed.
            string[] relationSocialIds = { AuthManager.CreateSocialId(user.Credentials.Id) };
            UserGetNotesCmd cmd = new UserGetNotesCmd(relationSocialIds, false);

            cmd.SetCluster(block.Cluster.Id).IgnoreSession().DisableErrorPopup()
                .IfStarting(cmdS => IsContinueBlockUserInLoading.Set(true))
                .IfOk(cmdS =>
                          {
                              UserNote orderUser = null;
                              var userCmd = (UserGetNotesCmd)cmdS;
                              UserGetNotesCmd.Output userResult = userCmd.Response.Dto;

                              if (userResult != null && userResult.Notes != null)
                              {
                                  // Only the first returned note is shown; with no notes,
                                  // ContinueBlockUser is set with null.
                                  orderUser = userResult.Notes.FirstOrDefault();
                              }

                              ContinueBlockUser.SetStatic(orderUser, block.Cluster.Id);
                          })
                .IfError(() => IsUserLoadingFailed.Set(true))
                .IfFinished(() => IsContinueBlockUserInLoading.Set(false))
                .Execute();
        }

        private void OnNewGameClusterSelected(GameCluster cluster)
        {
            // If a guest account already exists on the cluster, the player must confirm; answering
            // No leaves everything unchanged.
            if (AppModel.Auth.HasGuest(cluster.Id))
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-login-hasGuestAccountWarning"),
                    DialogResult.Yes | DialogResult.No, false, result =>
                    {
                        if (result == DialogResult.Yes)
                        {
                            LoginWithNewUser(cluster.Id);
                        }
                    });
            }
            else
            {
                LoginWithNewUser(cluster.Id);
            }
        }

        private void OnContinueClusterSelected(GameCluster cluster)
        {
            // Continuing on a picked cluster stores only its id in the login before the restart.
            AppModel.Auth.ExplicitLogin = ExplicitLogin.Cluster(cluster.Id);
            AppViewModel.Login.RequestRestart();
        }

        #endregion

        public class State
        {
            public bool BraredexIdMode;
        }

        public enum Mode
        {
            /// <summary>
            /// Values are stored in ShowMode as ints, with Main first.
            /// </summary>
            Main,
            LoginWithPlId
        }
    }
}

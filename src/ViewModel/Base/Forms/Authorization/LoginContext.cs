/*
 * Drives a sign-in form with two modes, chosen by the form state: signing in with an email
 * account, or linking the current player to that account. Refresh sets the localized texts for the
 * mode and clears the inputs. OnActionClick validates the inputs, shows the first error in a
 * message box, and otherwise hands off to PerformAuthAction. The shared _commandStarted flag
 * allows one command at a time until that command's finish callback clears it. Sign-in logs off
 * first, then stores the email and hashed password as the explicit login and requests a restart.
 * Linking sends the credentials directly.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Login.Commands;
using AuthenticateCmd = Assets.Model.Base.Gameplay.Login.Commands.AuthenticateCmd;
using GetActionLinkCmd = Assets.Model.Base.Gameplay.Login.Commands.GetActionLinkCmd;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;
using UnityEngine;

namespace Assets.ViewModel.Base.Forms.Authorization
{
    public class LoginContext : FormContext<LoginContext.State>
    {
        /// <summary>
        /// Read through CurrentState. ShowState decides which texts Refresh shows and which command
        /// PerformAuthAction starts.
        /// </summary>
        public class State
        {
            public enum Operation
            {
                LoginWithAccount,
                LinkAccount
            }
            public Operation ShowState;
        }

        public readonly StringProperty FirstDescription = new StringProperty();
        public readonly StringProperty SecondDescription = new StringProperty();
        public readonly StringProperty EMail = new StringProperty();
        public readonly StringProperty Password = new StringProperty();
        public readonly StringProperty ActionText = new StringProperty();

        /// <summary>
        /// Becomes true only in the success callback of the link command and is never reset in this
        /// class.
        /// </summary>
        public bool IsLinked { get; private set; }

        /// <summary>
        /// Set before a command starts and cleared in that command's IfFinished callback, so clicks
        /// made while a command is pending are ignored.
        /// </summary>
        private volatile bool _commandStarted;

        protected override void Refresh(Assets.Model.Base.Gameplay.UserReadContext user)
        {
            // Any value other than LoginWithAccount gets the link texts.
            if (CurrentState.ShowState == State.Operation.LoginWithAccount)
            {
                FirstDescription.SetLocalizedValue("forms-login-loginTopDescription");
                SecondDescription.SetLocalizedValue("forms-login-loginBottomDescription");
                TitleText.SetLocalizedValue("forms-signIn-header");
                ActionText.SetLocalizedValue("forms-signIn-signIn");
            }
            else
            {
                FirstDescription.SetLocalizedValue("forms-login-linkTopDescription");
                SecondDescription.SetLocalizedValue("forms-login-linkBottomDescription");
                TitleText.SetLocalizedValue("forms-signIn-linkHeader");
                ActionText.SetLocalizedValue("forms-signIn-link");
            }

            // Inputs are cleared on every refresh, so earlier entries do not stay on the form.
            EMail.Set(string.Empty);
            Password.Set(string.Empty);
        }

        public void OnActionClick()
        {
            // The checks run in order and only the first failure is reported. For example, email
            // "abc" with an empty password shows only the invalid-email message.
            string err = null;
            
            if (string.IsNullOrEmpty(EMail.Value))
            {
                err = Localizer.Instance.Localize("forms-registration-errorEmptyEmail");
            }
            else if (!AuthenticateCmd.EmailRegex.IsMatch(EMail.Value)) 
            {
                err = Localizer.Instance.Localize("forms-registration-errorNotValidEmail");
            }
            else if (string.IsNullOrEmpty(Password.Value))
            {
                err = Localizer.Instance.Localize("forms-registration-errorEmptyPass");
            }

            if (!string.IsNullOrEmpty(err))
            {
                AppViewModel.Dialogs.OpenMessageBox(err, DialogResult.Ok);
                return;
            }

            PerformAuthAction(CurrentState.ShowState);
        }
        
        public void OnRestorePassword()
        {
            var cmd = new GetActionLinkCmd(GetActionLinkCmd.LinkAction.ForgotPassword);
                cmd
                    .IfOk(cmd_ =>
                    {
                        // The callback argument is cast through object back to GetActionLinkCmd to
                        // read the Link it received. That link is then opened outside the app with
                        // Application.OpenURL.
                        var passCmd = (GetActionLinkCmd)(object)cmd_;
                        Application.OpenURL(passCmd.Link);
                    })
                    .Execute();
        }

        private void PerformAuthAction(State.Operation operation)
        {
            if (_commandStarted)
                return;

            _commandStarted = true;

            // Advertising logout runs before either command, whatever that command's outcome.
            AppModel.Advertising.Logout();

            if (operation == State.Operation.LinkAccount)
                StartLinkCommand();
            else
                StartAuthComamnd();
        }

        private void StartLinkCommand()
        {
            // The third argument is false here and true in the registration form, and is otherwise
            // identical.
            var cmd = new ConnectToGlobalIdCmd(EMail.Value, Password.Value, false);
            cmd
                .IfOk(c =>
                {
                    // The flag is set before the success box opens and the form returns to the
                    // previous one.
                    IsLinked = true;
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-signIn-linkSuccess"), DialogResult.Ok);
                    AppViewModel.Forms.OpenPrevious();
                })
                .IfFinished(cmd_ =>
                {
                    _commandStarted = false;
                })
                .Execute();
        }

        private void StartAuthComamnd()
        {
            // Logoff runs first. Only if it succeeds are the credentials stored and the restart
            // requested, so the stored login is in place before the restart.
            var logoffCmd = new LogoffCmd();
                logoffCmd
                    .IfOk(cmd =>
                    {
                        // The MD5 hash of the entered password is stored, not the password itself.
                        string passHash = SignatureUtils.GetMd5Hash(Password.Value);
                        AppModel.Auth.ExplicitLogin = ExplicitLogin.Global(EMail.Value, passHash);
                        AppViewModel.Login.RequestRestart();
                    })
                    .IfFinished(c =>
                    {
                        _commandStarted = false;
                    })
                    .Execute();
        }
    }
}

/*
 * Drives an account-registration form. Initialize sets the title and a description that joins the
 * info text with the password rules, and Refresh empties the three input fields. OnSend checks the
 * inputs in a fixed order, shows the first error in a message box, and otherwise sends the email
 * and password with ConnectToGlobalIdCmd. On success it confirms and returns to the previous form.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Login.Commands;
using AuthenticateCmd = Assets.Model.Base.Gameplay.Login.Commands.AuthenticateCmd;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.Authorization
{
    public class RegistrationContext : FormContext
    {
        public readonly StringProperty EMail = new StringProperty();
        public readonly StringProperty Password = new StringProperty();
        public readonly StringProperty ConfirmPassword = new StringProperty();
        public readonly StringProperty Description = new StringProperty();

        protected override void Initialize(Assets.Model.Base.Gameplay.UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-registration-header");
            // The password-rules text appears up front here and is also appended to the empty and
            // mismatched password errors below.
            Description.Set(string.Format("{0}\n{1}", 
                Localizer.Instance.Localize("forms-registration-info"),
                Localizer.Instance.Localize("forms-registration-errorInvalidPass")));
        }

        protected override void Refresh(Assets.Model.Base.Gameplay.UserReadContext user)
        {
            EMail.Set(string.Empty);
            Password.Set(string.Empty);
            ConfirmPassword.Set(string.Empty);
        }

        public void OnSend()
        {
            // Only the first failing check sets err. For example, a valid email with Password
            // "abc" and ConfirmPassword "abd" gives the not-same message plus the rules.
            string err = null;
            
            if (string.IsNullOrEmpty(EMail.Value))
            {
                err = Localizer.Instance.Localize("forms-registration-errorEmptyEmail");
            }
            else if (!AuthenticateCmd.EmailRegex.IsMatch(EMail.Value)) 
            {
                err = Localizer.Instance.Localize("forms-registration-errorNotValidEmail");
            }
            else if (string.IsNullOrEmpty(Password.Value) || string.IsNullOrEmpty(ConfirmPassword.Value))
            {
                err = string.Format("{0}\n{1}", 
                    Localizer.Instance.Localize("forms-registration-errorEmptyPass"),
                    Localizer.Instance.Localize("forms-registration-errorInvalidPass"));
            }
            else if (Password.Value != ConfirmPassword.Value)
            {
                err = string.Format("{0}\n{1}",
                    Localizer.Instance.Localize("forms-registration-errorNotSamePass"),
                    Localizer.Instance.Localize("forms-registration-errorInvalidPass"));
            }
            else if(!AuthenticateCmd.PasswordRegex.IsMatch(Password.Value))
            {
                err = string.Format("{0}",
                    Localizer.Instance.Localize("forms-registration-errorInvalidPass"));
            }
            
            if (!string.IsNullOrEmpty(err))
            {
                AppViewModel.Dialogs.OpenMessageBox(err, DialogResult.Ok);
                return;
            }

            // Runs only when every check passed. No failure callback is attached here, so this
            // form shows nothing of its own if the command fails.
            var cmd = new ConnectToGlobalIdCmd(EMail.Value, Password.Value, true);
                cmd
                    .IfOk(c =>
                    {
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-registration-success"), DialogResult.Ok);
                        AppViewModel.Forms.OpenPrevious();
                    })
                    .Execute();
        }
    }
}

/*
 * Authorization popup with two modes, main and login-with-id. When the state has BraredexIdMode
 * set, the popup opens straight in id mode, and Back restarts the app instead of returning to the
 * main mode.
 */
using Assets.Model.Base;

namespace Assets.ViewModel.Base.Popups
{
    public class NordsAuthorizationContext : AuthorizationContext
    {
        protected override void Set()
        {
            base.Set();

            if (CurrentState != null && CurrentState.BraredexIdMode)
            {
                ShowMode.Set((int)Mode.LoginWithPlId);
            }
        }

        public void OnOpenLoginPopup()
        {
            ShowMode.Set((int)Mode.LoginWithPlId);
        }

        public void OnBackClick()
        {
            if (CurrentState != null && CurrentState.BraredexIdMode)
            {
                AppViewModel.Restart();
            }
            else
            {
                ShowMode.Set((int)Mode.Main);
            }
        }

        /// <summary>
        /// Popups are closed before the restart, so none stay open over the restarted app.
        /// </summary>
        protected override void LoginWithNewUserEnding()
        {
            AppViewModel.Popups.CloseAllPopups();
            AppViewModel.RestartAndContinue();
        }

        public enum Mode
        {
            Main,
            LoginWithPlId
        }
    }
}

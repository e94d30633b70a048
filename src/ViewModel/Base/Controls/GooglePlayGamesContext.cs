/*
 * Mirrors Google Play Games support and sign-in status into two flags, which are refreshed from
 * the social model whenever its login-status event fires. OnLogin forces a sign-in. On success it
 * processes social achievements for the user; on failure it shows a message that depends on
 * whether permission was granted. Logout and the achievements view are forwarded directly.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls
{
    public class GooglePlayGamesContext : RefreshableContext
    {
        public readonly BoolProperty GooglePlayIsAvailable = new BoolProperty();

        public readonly BoolProperty GooglePlayIsAuthenticated = new BoolProperty();

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(AppModel.Social.GooglePlay.OnLoginStatusChaged);
        }

        protected override void Refresh(UserReadContext user)
        {
            GooglePlayIsAvailable.Set(AppModel.Social.GooglePlay.IsSupported);
            GooglePlayIsAuthenticated.Set(AppModel.Social.GooglePlay.IsAuthenticated);
        }

        public void OnLogin()
        {
            AppModel.Social.GooglePlay.ForceLogin((success, granted) =>
                {
                    // The flag is set straight from the login result instead of waiting for the
                    // status event.
                    GooglePlayIsAuthenticated.Set(success);
                    if (!success)
                    {
                        // A false granted value selects the not-granted message; any other failure
                        // gets the general login error.
                        string message = !granted ?  Localizer.Instance.Localize("forms-settings-profile-googlePlayServiceNotGranted") :
                                                    Localizer.Instance.Localize("forms-settings-profile-googlePlayServiceLoginError");

                        AppViewModel.Dialogs.OpenMessageBox(message);
                    }
                    else
                    {
                        // A user read context is opened only for this call and disposed when the
                        // using block ends.
                        using (UserReadContext user = AppModel.ReadUser())
                        {
                            user.Stats.ProcessSocialAchievements();
                        }
                    }
                });
        }

        public void OnGooglePlusLogout()
        {
            AppModel.Social.GooglePlay.Logout();
            // The flag is cleared directly after logging out instead of waiting for a status
            // refresh.
            GooglePlayIsAuthenticated.Set(false);
        }

        public void OnGooglePlayAchievementsClick()
        {
            AppModel.Social.GooglePlay.ShowAchievements();
        }
    }
}

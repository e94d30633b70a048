/*
 * Shows the Facebook and Viber connection state and routes button clicks either to sending invites
 * or to logging in. Subscribe ties refreshing to the Facebook login and info-update events and to
 * the Viber login event. Refresh copies availability and connection state from the app view model
 * into bool properties. The click handlers branch on those cached properties, not on the live
 * connection state.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.SocialInteraction.Facebook;
using Assets.Model.Base.Gameplay.Users;
using Facebook.Unity;
using UnityEngine;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base.Gameplay;

namespace Assets.ViewModel.Base.Forms.Virality
{
    public class ConnectToFacebookControlContext : RefreshableContext
    {
        public readonly BoolProperty FacebookIsAuthenticated = new BoolProperty();

        public readonly BoolProperty ViberIsAvailable = new BoolProperty();

        public readonly BoolProperty ViberIsAuthenticated = new BoolProperty();

        public readonly BoolProperty RedeemFieldVisible = new BoolProperty();

        public readonly StringProperty FacebookInfo = new StringProperty();

        public readonly StringProperty RedeemCode = new StringProperty();

        public ConnectToFacebookControlContext() : base() { }

        protected override void Subscribe(UserReadContext user)
        {
            this.Subscriber.Enable(AppViewModel.Facebook.LoggedInEvent);
            this.Subscriber.Enable(AppViewModel.Facebook.OnInfoUpdate);
            this.Subscriber.Enable(AppViewModel.Viber.LoggedInEvent);
        }

        protected override void Refresh(UserReadContext user)
        {
            this.ViberIsAvailable.Set(AppViewModel.Viber.IsAvailable);
            this.ViberIsAuthenticated.Set(AppViewModel.Viber.IsConnected);
            this.FacebookIsAuthenticated.Set(AppViewModel.Facebook.IsConnected);

            // Picks the not-authenticated text when Facebook is not connected, and the connected
            // text otherwise.
            this.FacebookInfo.SetLocalizedValue(!AppViewModel.Facebook.IsConnected
                ? "forms-viralityForm-faceBookInfoNotAuthenticated"
                : "forms-viralityForm-faceBookInfo");
        }

        public void OnFBCLick()
        {
            // Uses the flag cached by the last Refresh; if the connection changed since then
            // without an event, the wrong branch can run.
            if ((bool)this.FacebookIsAuthenticated)
            {
                AppModel.Social.Facebook.SendInvites();
            }
            else
            {
                AppViewModel.Facebook.LoginAndConnect();
            }
        }

        public void OnViberClick()
        {
            if ((bool)this.ViberIsAuthenticated)
            {
                // The friends popup opens only when TryInviteFriends invokes this callback.
                AppViewModel.Viber.TryInviteFriends(() =>
                {
                    AppViewModel.Popups.Open(PopupType.ViberFriendsPopup);
                });

            }
            else
            {
                AppViewModel.Viber.LoginAndConnect();
            }
        }

        public void FacebookLogout()
        {
            AppViewModel.Facebook.Logout();
        }
    }
}

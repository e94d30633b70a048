/*
 * Base context for virality tabs. It exposes the Facebook login state, enables the Facebook login
 * event in its subscriptions, and forwards login and invite actions to AppViewModel.Facebook.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.Virality
{
    public class ViralityTabsBaseContext : RefreshableContext
    {
        /// <summary>
        /// Wraps the shared LoggedIn value rather than holding its own copy.
        /// </summary>
        public readonly WrapperProperty<bool> FacebookIsAuthenticated = new WrapperProperty<bool>(AppViewModel.Facebook.LoggedIn);
        
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(AppViewModel.Facebook.LoggedInEvent);
        }
        
        public void FacebookLogin()
        {
            AppViewModel.Facebook.LoginAndConnect();
        }

        public void OnSendInvites()
        {
            AppViewModel.Facebook.SendInvites();
        }
    }
}

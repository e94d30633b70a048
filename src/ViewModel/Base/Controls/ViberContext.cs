/*
 * Exposes Viber availability and connection as bindable flags, refreshed on each Viber login
 * event. OnClick asks for confirmation and logs out when connected, and otherwise starts login and
 * connection.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.SocialInteraction.Viber;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls
{
	public class ViberContext : RefreshableContext
	{
		public readonly BoolProperty IsAvailable = new BoolProperty();
		public readonly BoolProperty IsAuthenticated = new BoolProperty();

		public ViberContext() { }

		protected override void Subscribe(UserReadContext user)
		{
            Subscriber.Enable(AppViewModel.Viber.LoggedInEvent);
		}

		protected override void Refresh(UserReadContext user)
		{
            IsAvailable.Set(AppViewModel.Viber.IsAvailable);
            IsAuthenticated.Set(AppViewModel.Viber.IsConnected);
		}

        public void OnClick()
        {
			if (IsAuthenticated)
				Logout();
			else
                AppViewModel.Viber.LoginAndConnect();
		}

		private static void Logout()
		{
			AppViewModel.Dialogs.OpenMessageBox(
				Localizer.Instance.Localize("popup-logoutConfirmation-viberLogout"),
			    DialogResult.Ok | DialogResult.Cancel, true,
			    delegate(DialogResult result)
			    {
			        // Only an Ok answer logs out. Cancel or closing the dialog leaves the session
			        // connected.
			        if (result != DialogResult.Ok)
			            return;

			        AppViewModel.Viber.Logout();
			    });
		}
    }
}

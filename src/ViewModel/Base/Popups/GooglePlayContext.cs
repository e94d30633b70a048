/*
 * Popup asking the player to log in to Google Play Games: enabling it sets the localized message,
 * and a click closes it and starts the login through its own GooglePlayGamesContext.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Popups
{
	public class GooglePlayContext : PopupContext
	{
		public StringProperty Message = new StringProperty();
		private readonly GooglePlayGamesContext _googlePlay  = new GooglePlayGamesContext();

		protected override void OnEnabled()
		{
			Message.SetLocalizedValue("common-googlePlus-loginToGooglePlus");
		}

		public void OnClickCallback()
		{
			ClosePopup();
			_googlePlay.OnLogin();
		}
	}
}

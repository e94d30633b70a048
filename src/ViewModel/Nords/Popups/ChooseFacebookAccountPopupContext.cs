/*
 * Popup that lets the user choose between the account signed in now and another account found for
 * the same Facebook login, with an incognito switch. Set fills both user notes from the state and
 * selects the current user. The two check handlers keep the selection flags mutually exclusive.
 * OnConnect hands the choice to ConfirmFacebookAccountPopupContext and closes this popup. Any
 * other way of closing logs Facebook out.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.Model.Base.Gameplay.Users.Notes;
namespace Assets.ViewModel.Nords.Popups
{
	public class ChooseFacebookAccountPopupContext : PopupContext<ChooseFacebookAccountPopupContext.State>
	{
		public class State
		{
			public UserNote ThisUser;
			public UserNote AnotherUser;
		}

		public readonly SwitchButtonContext IncognitoOn = new SwitchButtonContext();
		public readonly UserNoteContext ThisUser = new UserNoteContext();
		public readonly UserNoteContext OldUser = new UserNoteContext();
		public readonly BoolProperty ThisUserSelected = new BoolProperty();
		public readonly BoolProperty OldUserSelected = new BoolProperty();

		/// <summary>
		/// Set to true on every enable and cleared only by OnConnect, so the popup logs Facebook
		/// out when it is dismissed without a choice.
		/// </summary>
		private bool _needFacebookLogout = false;

		protected override void Set()
		{
			// Defaults: incognito on and the current user selected.
			IncognitoOn.Set(true);
			ThisUser.Set(CurrentState.ThisUser);
			OldUser.Set(CurrentState.AnotherUser);
			ThisUserSelected.Set(true);
			OldUserSelected.Set(false);
		}

		protected override void OnEnabled()
		{
			_needFacebookLogout = true;
		}

		/// <summary>
		/// Runs on every disable, including the close in OnConnect, which is why OnConnect clears
		/// the flag first.
		/// </summary>
		protected override void OnDisabled()
		{
			if (_needFacebookLogout)
			{
				AppViewModel.Facebook.Logout();
			}
		}

		public void ThisUserChecked()
		{
			ThisUserSelected.Set(true);
			OldUserSelected.Set(false);
		}

		public void OldUserChecked()
		{
			ThisUserSelected.Set(false);
			OldUserSelected.Set(true);
		}

		public void OnConnect()
		{
			_needFacebookLogout = false;

			// If the current user is selected, the confirm popup gets User = ThisUser and
			// KnownSocialId = AnotherUser.SocialId; if the old user is selected, it gets
			// AnotherUser and a null KnownSocialId, which makes that popup restart the login
			// instead. Profile sharing is the inverse of the incognito switch.
			AppViewModel.Popups.Open(PopupType.ConfirmFacebookAccountPopup, new ConfirmFacebookAccountPopupContext.State
			{
				User = ThisUserSelected ? CurrentState.ThisUser : CurrentState.AnotherUser,
				KnownSocialId = ThisUserSelected ? CurrentState.AnotherUser.SocialId : null,
				AllowShowProfile = !IncognitoOn.IsOn
			});

			ClosePopup();
		}
	}
}

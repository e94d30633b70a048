/*
 * Confirms the account picked in ChooseFacebookAccountPopupContext and carries out the choice. A
 * non-null KnownSocialId links the current account to Facebook through ConnectFacebookCmd and
 * reports the result in a message box. A null one forces a fresh login by clearing the stored
 * credentials and restarting the app. Facebook is logged out on explicit close, on a failed link,
 * and on disable unless a successful path cleared _needFacebookLogout.
 */
using Assets.Model.Base;
using BaseLocalizer = Assets.Model.Base.Common.Localization.Localizer;
using Assets.Model.Base.Gameplay.Login;
using ConnectFacebookCmd = Assets.Model.Base.Common.SocialInteraction.Facebook.Commands.ConnectFacebookCmd;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.AuthServer;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Nords.Popups
{
	public class ConfirmFacebookAccountPopupContext : PopupContext<ConfirmFacebookAccountPopupContext.State>
	{
		public class State
		{
			public UserNote User;
			public string KnownSocialId;
			public bool AllowShowProfile;
		}

		public readonly UserNoteContext UserNote = new UserNoteContext();
		
		private bool _needFacebookLogout = true;

		protected override void Set()
		{
			UserNote.Set(CurrentState.User);
		}

		protected override void OnEnabled()
		{
			_needFacebookLogout = true;
		}

		protected override void OnDisabled()
		{
			if (_needFacebookLogout)
			{
				AppViewModel.Facebook.Logout();
			}
		}

		public void OnConnect()
		{
			// KnownSocialId is non-null only when the current user was chosen.
			if (CurrentState.KnownSocialId != null)
			{
				ConnectCurrentAccountToFacebook();
			}
			else
			{
				// Cleared before Restart so the later disable does not log out the Facebook
				// session the forced login will use.
				_needFacebookLogout = false;
				AppModel.Auth.Option = AuthOption.ForceLogin;
				AppModel.Settings.AuthServer.Credentials = null;
				AppViewModel.Restart();
			}
		}

		public override void ClosePopup()
		{
			// Logs out first, whatever the flag says, then runs the base close.
			AppViewModel.Facebook.Logout();
			base.ClosePopup();
		}

		private void ConnectCurrentAccountToFacebook()
		{
			var connectFacebookCmd = new ConnectFacebookCmd(CurrentState.KnownSocialId, 
															CurrentState.AllowShowProfile);

			connectFacebookCmd
				.IfOk(cmd =>
					{
						// A command that finishes OK can still carry a server error in its Dto, so
						// success is judged by Dto.Error.
						if (connectFacebookCmd.Dto.Error == null)
						{
							_needFacebookLogout = false;
							AppViewModel.Dialogs.OpenMessageBox(BaseLocalizer.Instance.Localize("forms-settings-profile-facebookConnected"), DialogResult.Ok, true);
						}
					else
						{
							AppViewModel.Dialogs.OpenMessageBox(BaseLocalizer.Instance.Localize("forms-settings-profile-facebookConnectError"), DialogResult.Ok, true);
							AppViewModel.Facebook.Logout();
						}
					})
				.IfError(cmd =>
				{
					AppViewModel.Facebook.Logout();
				}
				)
				.IfFinished(cmd => { Close(false); })
				.Execute();
		}
	}
}

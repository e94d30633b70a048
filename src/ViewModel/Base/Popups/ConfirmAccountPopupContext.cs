/*
 * Asks the player to confirm linking a Facebook or Viber account to the game account, showing the
 * note of the user behind the social id. It then either connects the account or restarts login
 * with it. Set picks the texts by Type and loads the user note, locally or from the server.
 * OnConnect connects when KnownSocialId is known and otherwise stores explicit login data and
 * requests a restart. Disabling the popup logs out of the social service unless a connect
 * succeeded or a restart was requested, and ClosePopup always logs out.
 */
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.SocialInteraction.Facebook.Commands;
using ConnectFacebookCmd = Assets.Model.Base.Common.SocialInteraction.Facebook.Commands.ConnectFacebookCmd;
using Assets.Model.Base.Common.SocialInteraction.Viber.Commands;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Popups
{
	public class ConfirmAccountPopupContext : PopupContext<ConfirmAccountPopupContext.State>
	{
		public readonly UserNoteContext UserNote = new UserNoteContext();
		public readonly StringProperty PopupTitle = new StringProperty();
		public readonly StringProperty ConfirmationText = new StringProperty();

		/// <summary>
		/// Reset to true on every enable; cleared only by a successful connect or by the restart
		/// path.
		/// </summary>
		private bool _needLogout = true;

		protected override void Set()
		{
			int? clusterId = AppModel.Auth.GetCurrentClusterId();
			
			// A note passed in the state takes precedence over a lookup by social id.
			UserNote userNote = CurrentState.UserNote ?? AppModel.UserNotes.GetBySocialId(CurrentState.SocialUserId);
			
			switch (CurrentState.Type)
			{
				case AccountType.Facebook:
					PopupTitle.SetLocalizedValue("popups-FBConnection-title");
					ConfirmationText.SetLocalizedValue("popups-FBConnection-confirmation");
					break;
				case AccountType.Viber:
					PopupTitle.SetLocalizedValue("popups-viberConnection-title");
					ConfirmationText.SetLocalizedValue("popups-viberConnection-confirmation");
					break;
			}

			if (userNote != null)
			{
				// A missing cluster id is shown as cluster 0.
				UserNote.SetStatic(userNote, clusterId ?? 0);
			}
			else
			{
				// With no local note, the notes for this one social id are fetched; when the
				// response has none for it, SetStatic gets null.
				var cmd = new UserGetNotesCmd(new List<string> { CurrentState.SocialUserId }, true);
				cmd.IfOk(cmdInner =>
							{
								var response = ((UserGetNotesCmd)cmdInner).Response;
								UserGetNotesCmd.Output dto = response.Dto;
								UserNote newNote = null;

								if (dto != null && dto.Notes != null)
								{
									newNote = dto.Notes.Find(n => n.SocialId == CurrentState.SocialUserId);
								}

								UserNote.SetStatic(newNote, clusterId ?? 0);
							})
						.Execute();
			}
		}

		protected override void OnEnabled()
		{
			_needLogout = true;
		}

		protected override void OnDisabled()
		{
			if (_needLogout)
			{
				Logout();
			}
		}

		public void OnConnect()
		{
			// With a known social id, the current account is linked directly; without it, login
			// restarts with an explicit Facebook or Viber login on the current cluster.
			if (CurrentState.KnownSocialId != null)
			{
				ConnectCurrentAccount();
			}
			else
			{
				// Cleared before the restart so that OnDisabled does not log out of the social
				// service.
				_needLogout = false;
				int? clusterId = AppModel.Auth.GetCurrentClusterId();
				AppModel.Auth.ExplicitLogin = Explicit(clusterId);
				AppViewModel.Login.RequestRestart();
			}
		}

		public override void ClosePopup()
		{
			// Closing through this method always logs out, whatever _needLogout holds.
			Logout();
			base.ClosePopup();
		}
		
		private void ConnectCurrentAccountToFacebook()
		{
			var cmd = new ConnectFacebookCmd(CurrentState.KnownSocialId, CurrentState.AllowShowProfile);
			cmd.IfOk(cmdInner =>
						{
							var connectCmd = (ConnectFacebookCmd)cmdInner;
							// An error in the response body is handled separately from a failed
							// command: it shows an error message and logs out, while a command
							// error only logs out.
							ConnectFacebookCmd.ConnectFbAccountError error = connectCmd.Dto.Error;
							if (error == null)
							{
								// Cleared so that OnDisabled does not log out of the account that
								// was just connected.
								_needLogout = false;
								AppViewModel.Facebook.UpdateAccount();
								AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-profile-facebookConnected"), DialogResult.Ok);
							}
							else
							{
								AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-profile-facebookConnectError"), DialogResult.Ok);
								AppViewModel.Facebook.Logout();
							}
						})
			    .IfError(cmdInner => AppViewModel.Facebook.Logout())
			    .IfFinished(cmdInner => Close(false))
			    .Execute();
		}

		private void ConnectCurrentAccountToViber()
		{
			// Follows the Facebook flow: success raises the Viber logged-in event, either kind of
			// error logs out of Viber, and the IfFinished handler closes the popup.
			var cmd = new ConnectToViberCmd(CurrentState.KnownSocialId, CurrentState.AllowShowProfile);
			cmd.IfOk(cmdInner =>
						{
							var response = (ConnectToViberCmd)cmdInner;
							ConnectToViberCmd.ConnectViberAccountError error = response.Dto.Error;
							if (error == null)
							{
								_needLogout = false;
								AppViewModel.Viber.LoggedInEvent.Enqueue();
								AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-profile-viberConnected"), DialogResult.Ok);
							}
							else
							{
								AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-profile-viberConnectError"), DialogResult.Ok);
								AppViewModel.Viber.Logout();
							}
						})
			    .IfError(cmdInner => AppViewModel.Viber.Logout())
			    .IfFinished(cmdInner => Close(false))
			    .Execute();
		}

		private void Logout()
		{
			switch (CurrentState.Type)
			{
				case AccountType.Facebook:
					AppViewModel.Facebook.Logout();
					break;
				case AccountType.Viber:
					AppViewModel.Viber.Logout();
					break;
			}
		}

		private ExplicitLoginData Explicit(int? clusterId)
		{
			switch (CurrentState.Type)
			{
				case AccountType.Facebook:
					return ExplicitLogin.Facebook(clusterId);
				case AccountType.Viber:
					return ExplicitLogin.Viber(clusterId);
				default:
					return null;
			}
		}

		private void ConnectCurrentAccount()
		{
			switch (CurrentState.Type)
			{
				case AccountType.Facebook:
					ConnectCurrentAccountToFacebook();
					break;
				case AccountType.Viber:
					ConnectCurrentAccountToViber();
					break;
			}
		}

		public enum AccountType
		{
			Facebook,
			Viber
		}

		public class State
		{
			public string SocialUserId;
			public UserNote UserNote;
			public string KnownSocialId;
			public bool AllowShowProfile;
			public AccountType Type;
		}
	}
}

/*
 * Wraps the Viber social manager for the UI layer by tracking a logged-in flag, running login and
 * logout, binding a Viber account to the current player, and gating friend invitations. The flag
 * and its change event are created lazily by Init, which every public entry point that touches
 * them calls first. LoginAndConnect blocks the waiting view before the Viber login, and each
 * outcome ends by unblocking it, either through LoginCallback or through Rebound. When the server
 * reports that the Viber account already belongs to another player, Rebound lets the player choose
 * between the two accounts.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Model.Base;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.SocialInteraction.Viber.Commands;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Common
{
	public class ViberHelper
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Same value as the OptionId given to the cancel choice in Rebound and checked in
		/// OnReboundOptionSelected.
		/// </summary>
		private const int Cancel = 2;

		private static Assets.Model.Base.Common.SocialInteraction.Viber.ViberManager Viber { get { return AppModel.Social.Viber; } }

		private BoolProperty _loggedIn;

		private EventNoExcept _event;

		public EventNoExcept LoggedInEvent
		{
			get
			{
				Init();
				return _event;
			}
		}

		public ReadProperty<bool> LoggedIn
		{
			get
			{
				Init();
				return _loggedIn;
			}
		}

		public bool IsAvailable => Viber.IsAvailableFeature;

		public bool IsConnected
		{
			get
			{
				var user = AppModel.Auth.GetCurrent();
				if (user == null || user.ViberCredentials == null || Viber.AccountInfo == null)
				{
					return false;
				}
				// Connected means logged in and the stored Viber credentials name the same user as
				// the live Viber account.
				return LoggedIn && user.ViberCredentials.UserId == Viber.AccountInfo.Id;
			}
		}

		private void Init()
		{
			// The event must exist before the property below subscribes to it, because the
			// OnChange handler goes through LoggedInEvent.
			if (_event == null)
			{
				_event = new EventNoExcept("ViberHelper.LoggedIn");
			}
			if (_loggedIn == null)
			{
				_loggedIn = new BoolProperty(Viber.IsLoggedIn);
				// From here on, every change of the flag is queued on LoggedInEvent.
				_loggedIn.OnChange += LoggedInEvent.Enqueue;
			}
		}

		public void Login(Action onSuccess = null, Action onError = null)
		{
			Init();
			// When Viber is not installed, onError runs right away and Viber.Login is never
			// called.
			if (!Viber.IsInstalled)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("viber-error-notInstalled"), DialogResult.Ok, true, null, null, null);
				if (onError != null)
				{
					onError();
				}
				return;
			}
			Viber.Login(delegate(bool success, string error)
			{
				_loggedIn.Set(success);
				if (success)
				{
					if (onSuccess != null)
					{
						onSuccess();
					}
				}
				else if (!string.IsNullOrEmpty(error))
				{
					// When there is an error text, onError is handed to the message box as its
					// callback instead of being run directly.
					AppViewModel.Dialogs.OpenMessageBox(error, DialogResult.Ok, false, delegate
					{
						if (onError != null)
						{
							onError();
						}
					}, null, null);
				}
				else if (onError != null)
				{
					onError();
				}
			});
		}

		public void LoginAndConnect()
		{
			Init();
			if (!Viber.IsInstalled)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("viber-error-notInstalled"), DialogResult.Ok, true, null, null, null);
				return;
			}
			// Every branch of the login callback below ends in LoginCallback or Rebound, and both
			// unblock this view again.
			AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
			Viber.Login(delegate(bool success, string error)
			{
				if (success)
				{
					string userId = null;
					DeviceUser current = AppModel.Auth.GetCurrent();
					if (current != null && current.ViberCredentials != null)
					{
						userId = current.ViberCredentials.UserId;
					}
					// If the player has no Viber id stored yet, the account is bound on the
					// server. A different stored id counts as a failure, and a matching one counts
					// as success.
					if (string.IsNullOrEmpty(userId))
					{
						Connect();
					}
					else if (!Viber.AccountInfo.Id.Equals(userId))
					{
						LoginCallback(success: false, Localizer.Instance.Localize("forms-settings-profile-accountBoundToOtherViber"));
					}
					else
					{
						LoginCallback(success: true, null);
					}
				}
				else
				{
					LoginCallback(success: false, error);
				}
			});
		}

		public void Logout()
		{
			Init();
			_loggedIn.Set(value: false);
			Viber.Logout();
		}

		public void TryInviteFriends(Action callback)
		{
			bool canInvite;
			using (UserReadContext user = AppModel.ReadUser())
			{
				DateTime? nextInvitationAvaliable = Viber.NextInvitationAvaliable;
				// Invites are allowed when no next-invitation time is set, or when that time is
				// earlier than the user's normalized time.
				canInvite = (!nextInvitationAvaliable.HasValue || Viber.NextInvitationAvaliable.Value < user.Normalization.Time);
			}
			if (!canInvite)
			{
				AppViewModel.Alerts.Open(PopupType.ViberInvitationAlertPopup, null);
			}
			else if (callback != null)
			{
				callback();
			}
		}

		private void Connect()
		{
			ConnectToViberCmd connectToViberCmd = new ConnectToViberCmd(null, true);
			connectToViberCmd.IfOk(delegate(WrapperCmd<ConnectToViberCmd.Output> cmd)
			{
				ConnectToViberCmd completedCmd = (ConnectToViberCmd)cmd;
				// A DTO error means the Viber account is already bound to another player, so the
				// account-choice flow takes over. A command failure below only resets the flag and
				// unblocks, with no message.
				if (completedCmd.Dto.Error != null)
				{
					Rebound(completedCmd.Dto.Error);
				}
				else
				{
					LoginCallback(success: true, Localizer.Instance.Localize("forms-settings-profile-viberConnected"));
				}
			}).IfError(() =>
			{
				LoginCallback(success: false, null);
			}).Execute();
		}

		private void Rebound(ConnectToViberCmd.ConnectViberAccountError error)
		{
			// The Viber login itself succeeded, so the flag is set to true even though binding is
			// still unresolved.
			_loggedIn.Set(value: true);
			AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
			int? currentClusterId = AppModel.Auth.GetCurrentClusterId();
			if (!currentClusterId.HasValue)
			{
				AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
				Log.Error("ViberHelper.Rebound() Error: ClusterId is null");
				return;
			}
			DeviceUser currentUser = AppModel.Auth.GetCurrent();
			if (currentUser == null || currentUser.Credentials == null)
			{
				AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
				Log.ErrorFormat("ViberHelper.Rebound() Error: {0}", (currentUser != null) ? "currentUser.Credentials is null" : "currentUser is null");
				return;
			}
			// Offers three options in this order: the current player's account, the account
			// already bound to this Viber id, and a cancel choice with OptionId 2.
			AskQuestionParams askQuestionParams = new AskQuestionParams
			{
				SelectAccountData = new AskQuestionSelectAccount
				{
					ClusterId = currentClusterId.Value,
					Title = (LocalizedText)Localizer.Instance.Localize("popups-viberConnection-title"),
					Description = (LocalizedText)Localizer.Instance.Localize("popups-viberConnection-attentionText")
				},
				Options = new List<QuestionOption>
				{
					new QuestionOption
					{
						SelectAccountData = new QuestionOptionSelectAccount
						{
							UserId = currentUser.Credentials.Id,
							GlobalAccount = (currentUser.GlobalCredentials != null),
							FacebookAccount = (currentUser.FacebookCredentials != null),
							ViberAccount = (currentUser.ViberCredentials != null)
						}
					},
					new QuestionOption
					{
						SelectAccountData = new QuestionOptionSelectAccount
						{
							UserId = error.UserId,
							GlobalAccount = error.BoundToGlobalId,
							FacebookAccount = error.BoundToFacebookId,
							ViberAccount = true
						}
					},
					new QuestionOption
					{
						OptionId = 2,
						TextData = new QuesionOptionText
						{
							Text = (LocalizedText)Localizer.Instance.Localize("global-app_cancel")
						}
					}
				}
			};
			AppViewModel.Popups.Open(PopupType.AccountSelectionPopup, new AccountSelectionContext.State
			{
				ClusterId = currentClusterId.Value,
				QuestionParams = askQuestionParams,
				OnOptionSelected = delegate(QuestionOption o, bool _)
				{
					// Both ids are captured here so the handler can tell which account the player
					// picked.
					OnReboundOptionSelected(o, currentUser.Credentials.Id, error.UserId);
				}
			});
		}

		private void OnReboundOptionSelected(QuestionOption option, long thisUserId, long otherUserId)
		{
			// A null option or the cancel option does nothing. Any other option opens the
			// confirmation popup for the chosen account.
			if (option != null && option.OptionId != 2)
			{
				long userId = option.SelectAccountData.UserId;
				AppViewModel.Popups.Open(PopupType.ConfirmFacebookAccountPopup, new ConfirmAccountPopupContext.State
				{
					Type = ConfirmAccountPopupContext.AccountType.Viber,
					SocialUserId = AuthManager.CreateSocialId(option.SelectAccountData.UserId),
					KnownSocialId = ((userId == thisUserId) ? AuthManager.CreateSocialId(otherUserId) : null)
				});
			}
		}

		/// <summary>
		/// Shared end point of the connect flow: it stores the result, releases the waiting view,
		/// and shows a message only when one is given.
		/// </summary>
		private void LoginCallback(bool success, string message)
		{
			_loggedIn.Set(success);
			AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
			if (!string.IsNullOrEmpty(message))
			{
				AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok, true, null, null, null);
			}
		}
	}
}

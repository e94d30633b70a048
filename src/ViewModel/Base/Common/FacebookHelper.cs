using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.SocialInteraction.Facebook;
using Assets.Model.Base.Gameplay.Login;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;
using ConnectFacebookCmd = Assets.Model.Base.Common.SocialInteraction.Facebook.Commands.ConnectFacebookCmd;

namespace Assets.ViewModel.Base.Common
{
	/// <summary>
	/// Wraps the Facebook manager for the view models: sign-in, linking the Facebook account to the
	/// current game profile, resolving clashes between accounts, and the friends permission.
	/// </summary>
	public class FacebookHelper
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Option id of the cancel choice in the account-selection question.
		/// </summary>
		private const int Cancel = 2;

		private const string FriendsPermission = "user_friends";

		private static FacebookManager Facebook { get { return AppModel.Social.Facebook; } }

		private BoolProperty _loggedIn;
		private BoolProperty _inited;
		private EventNoExcept _loggedInEvent;
		private EventNoExcept _onInfoUpdate;

		public EventNoExcept LoggedInEvent
		{
			get
			{
				Init();
				return _loggedInEvent;
			}
		}

		/// <summary>
		/// Raised after the account info has been loaded again.
		/// </summary>
		public EventNoExcept OnInfoUpdate
		{
			get
			{
				Init();
				return _onInfoUpdate;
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

		/// <summary>
		/// Becomes true once the SDK has finished its initialisation.
		/// </summary>
		public ReadProperty<bool> Inited
		{
			get
			{
				Init();
				return _inited;
			}
		}

		public bool CanUse
		{
			get { return Facebook.CanUse; }
		}

		/// <summary>
		/// Connected only when logged in and the Facebook id stored on the device user matches the
		/// id of the live session.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				var user = AppModel.Auth.GetCurrent();
				if (user == null || user.FacebookCredentials == null)
				{
					return false;
				}
				return LoggedIn && user.FacebookCredentials.UserId == Facebook.UserId;
			}
		}

		private void Init()
		{
			if (_loggedInEvent != null)
			{
				return;
			}
			_loggedInEvent = new EventNoExcept("FacebookHelper.LoggedIn");
			_onInfoUpdate = new EventNoExcept("FacebookHelper.OnInfoUpdate");
			_loggedIn = new BoolProperty(Facebook.IsLoggedIn);
			_loggedIn.OnChange += _loggedInEvent.Enqueue;
			_inited = new BoolProperty(Facebook.CanUse);
			Facebook.PerformAfterInit(() => _inited.Set(true));
		}

		public void Login(Action onSuccess = null)
		{
			Init();
			Facebook.Login((success, error) =>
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
					AppViewModel.Dialogs.OpenMessageBox(error, DialogResult.Ok, true);
				}
			});
		}

		public void LoginAndConnect()
		{
			Init();
			// Without a finished initialisation the manager never answers, so input is not blocked.
			if (!Facebook.CanUse)
			{
				return;
			}
			// Input stays blocked until LoginCallback or Rebound unblocks it.
			AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
			Facebook.Login((success, error) =>
			{
				if (!success)
				{
					LoginCallback(false, error);
					return;
				}
				var current = AppModel.Auth.GetCurrent();
				var userId = current != null && current.FacebookCredentials != null ? current.FacebookCredentials.UserId : null;
				// A profile with no Facebook binding yet gets linked on the server; one bound to a
				// different Facebook id is refused.
				if (string.IsNullOrEmpty(userId))
				{
					Connect();
				}
				else if (userId != Facebook.UserId)
				{
					LoginCallback(false, Localizer.Instance.Localize("forms-settings-profile-facebookConnectError"));
				}
				else
				{
					LoginCallback(true, null);
				}
			});
		}

		public void Logout()
		{
			Init();
			_loggedIn.Set(false);
			Facebook.Logout();
		}

		public void UpdateAccount()
		{
			Facebook.UpdateAccount(OnInfoUpdate.Enqueue);
		}

		/// <summary>
		/// Invites go out only from a connected account; otherwise the player is asked to connect.
		/// </summary>
		public void SendInvites()
		{
			if (IsConnected)
			{
				Facebook.SendInvites();
			}
			else
			{
				LoginAndConnect();
			}
		}

		/// <summary>
		/// True when the friends permission is granted. Otherwise it is requested and false is
		/// returned; onRefused runs when the permission is still missing after the request.
		/// </summary>
		public bool CheckFBPermissions(Action onRefused)
		{
			if (Facebook.HasPermission(FriendsPermission))
			{
				return true;
			}
			Facebook.RequestAdditionalPermissions(new[] { FriendsPermission }, (success, error) =>
			{
				if (Facebook.HasPermission(FriendsPermission))
				{
					LoggedInEvent.Enqueue();
				}
				else if (onRefused != null)
				{
					onRefused();
				}
			});
			return false;
		}

		private void Connect()
		{
			var cmd = new ConnectFacebookCmd(null, true);
			cmd.IfOk(cmdInner =>
			{
				var error = ((ConnectFacebookCmd)cmdInner).Dto.Error;
				if (error != null)
				{
					// This Facebook account already belongs to another profile, so the player is
					// asked which one to keep.
					Rebound(error);
					return;
				}
				LoginCallback(true, Localizer.Instance.Localize("forms-settings-profile-facebookConnected"));
				UpdateAccount();
			}).IfError(cmdInner => LoginCallback(false, null)).Execute();
		}

		private void Rebound(ConnectFacebookCmd.ConnectFbAccountError error)
		{
			_loggedIn.Set(true);
			AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
			int? clusterId = AppModel.Auth.GetCurrentClusterId();
			DeviceUser currentUser = AppModel.Auth.GetCurrent();
			if (!clusterId.HasValue || currentUser == null || currentUser.Credentials == null)
			{
				Log.Error("FacebookHelper.Rebound() Error: no current cluster or user");
				return;
			}
			// Three choices: the current profile, the profile already bound to this Facebook id,
			// and cancel.
			var questionParams = new AskQuestionParams
			{
				SelectAccountData = new AskQuestionSelectAccount
				{
					ClusterId = clusterId.Value,
					Title = (LocalizedText)Localizer.Instance.Localize("popups-FBConnection-title"),
					Description = (LocalizedText)Localizer.Instance.Localize("popups-FBConnection-confirmation")
				},
				Options = new List<QuestionOption>
				{
					new QuestionOption
					{
						SelectAccountData = new QuestionOptionSelectAccount
						{
							UserId = currentUser.Credentials.Id,
							GlobalAccount = currentUser.GlobalCredentials != null,
							FacebookAccount = currentUser.FacebookCredentials != null,
							ViberAccount = currentUser.ViberCredentials != null
						}
					},
					new QuestionOption
					{
						SelectAccountData = new QuestionOptionSelectAccount
						{
							UserId = error.UserId,
							GlobalAccount = error.BoundToGlobalId,
							FacebookAccount = true,
							ViberAccount = error.BoundToViber
						}
					},
					new QuestionOption
					{
						OptionId = Cancel,
						TextData = new QuesionOptionText { Text = (LocalizedText)Localizer.Instance.Localize("global-app_cancel") }
					}
				}
			};
			long thisUserId = currentUser.Credentials.Id;
			AppViewModel.Popups.Open(PopupType.AccountSelectionPopup, new AccountSelectionContext.State
			{
				ClusterId = clusterId.Value,
				QuestionParams = questionParams,
				OnOptionSelected = (option, _) => OnReboundOptionSelected(option, thisUserId, error.UserId)
			});
		}

		private void OnReboundOptionSelected(QuestionOption option, long thisUserId, long otherUserId)
		{
			if (option == null || option.OptionId == Cancel)
			{
				Logout();
				return;
			}
			long userId = option.SelectAccountData.UserId;
			AppViewModel.Popups.Open(PopupType.ConfirmFacebookAccountPopup, new ConfirmAccountPopupContext.State
			{
				Type = ConfirmAccountPopupContext.AccountType.Facebook,
				SocialUserId = AuthManager.CreateSocialId(userId),
				KnownSocialId = userId == thisUserId ? AuthManager.CreateSocialId(otherUserId) : null
			});
		}

		/// <summary>
		/// Shared end of the connect flow: records the result, releases the waiting view and shows
		/// any message.
		/// </summary>
		private void LoginCallback(bool success, string message)
		{
			_loggedIn.Set(success);
			AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
			if (!string.IsNullOrEmpty(message))
			{
				AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok, true);
			}
		}
	}
}

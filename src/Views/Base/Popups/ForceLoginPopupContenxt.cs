/*
 * Backs a popup that lets the forced-login credentials be edited before logging in. OnEnabled
 * fills the bindable properties from AppViewModel.Config.ForceLoginConfig, or clears them when
 * force login is off. DoLogin parses the cluster id, writes the edited values back into that
 * config and calls ApplyForceLoginIfRequired. On success it requests a login restart; otherwise it
 * shows an error box.
 */
#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>ForceLoginPopupContenxt</c>.
	/// </summary>
	public class ForceLoginPopupContenxt : PopupContext
	{
		public readonly StringProperty SocialId = new StringProperty();
		public readonly StringProperty Password = new StringProperty();
		public readonly BoolProperty PasswordIsMd5 = new BoolProperty();
		public readonly StringProperty AuthKey = new StringProperty();
		public readonly StringProperty Email = new StringProperty();
		public readonly StringProperty ClusterId = new StringProperty();

		protected override void OnEnabled()
		{
			// When force login is off, every field is reset to null or false, so the popup opens
			// empty instead of keeping earlier input.
			if (!AppViewModel.Config.ForceLoggedIn)
			{
				SocialId.Set(null);
				PasswordIsMd5.Set(false);
				Password.Set(null);
				AuthKey.Set(null);
				Email.Set(null);
				ClusterId.Set(null);
				return;
			}

			var config = AppViewModel.Config.ForceLoginConfig;

			SocialId.Set(config.SocialId);
			PasswordIsMd5.Set(config.PassIsMd5);
			Password.Set(config.Password);
			AuthKey.Set(config.AuthSecurityKey);
			Email.Set(config.Email);
			ClusterId.Set(config.ClusterId);
		}

		public void DoLogin()
		{
			int clusterId;
			// ClusterId is edited as text but stored as an int, so input like "abc" stops here
			// before any config field is changed.
			if (!int.TryParse(ClusterId.Value, out clusterId))
			{
				AppViewModel.Dialogs.OpenMessageBox("Failed to force login: invalid clusterId",
					DialogResult.Ok, true);
				return;
			}

			// The values are stored in ForceLoginConfig before ApplyForceLoginIfRequired runs, and
			// that call takes no arguments.
			var config = AppViewModel.Config.ForceLoginConfig;
			config.SocialId = SocialId.Value;
			config.PassIsMd5 = PasswordIsMd5.Value;
			config.Password = Password.Value;
			config.AuthSecurityKey = AuthKey.Value;
			config.Email = Email.Value;
			config.ClusterId = clusterId;

			// A true result restarts login with the new settings; false falls through to the error
			// message.
			if (AppViewModel.Config.ApplyForceLoginIfRequired())
			{
				AppViewModel.Login.RequestRestart();
				return;
			}

			AppViewModel.Dialogs.OpenMessageBox("Failed to force login: invalid input data",
				DialogResult.Ok, true);
		}

		/// <summary>
		/// Flips the flag on each call, so two calls restore the original value.
		/// </summary>
		public void InvertIsMd5()
		{
			PasswordIsMd5.Set(!PasswordIsMd5.Value);
		}
	}
}

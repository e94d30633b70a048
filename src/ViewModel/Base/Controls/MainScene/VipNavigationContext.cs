/*
 * Drives the main-scene VIP button: when the VIP feature is enabled for the user, it shows
 * availability, level, whether a VIP state is active and the remaining activation time, and opens
 * the VIP status form on click. Initialize sets IsAvaliable, and Subscribe, Refresh and
 * RefreshOnNormalized return early while it is false. Refresh reloads the level and active state
 * after VIP events. While a state is active, the normalized refresh counts down to its end time.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Vip;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.VipStatus;
using System;

namespace Assets.ViewModel.Base.Controls.MainScene
{
	public class VipNavigationContext : RefreshableContext
	{
		public readonly BoolProperty IsAvaliable = new BoolProperty();

		public readonly BoolProperty IsEnabled = new BoolProperty();

		public readonly BoolProperty IsLevelVisible = new BoolProperty();

		public readonly IntProperty Level = new IntProperty();

		public readonly StringProperty ActivationTime = new StringProperty();

		public VipNavigationContext()
		{
		}

		protected override void Initialize(UserReadContext user)
		{
			if (!VipWrapper.VipFeatureEnabled(user))
			{
				return;
			}
			this.IsAvaliable.Set(true);
			// The level badge is shown only for a positive level, so level 0 hides it.
			this.IsLevelVisible.Set(user.Vip.VipLevel > 0);
			this.Level.Set(user.Vip.VipLevel);
			this.IsEnabled.Set(user.Vip.ActiveState != null);
		}

		protected override void Subscribe(UserReadContext user)
		{
			if (!this.IsAvaliable)
			{
				return;
			}
			base.Subscriber.Enable(user.Vip.VipActiveStateChanged);
			base.Subscriber.Enable(user.Vip.VipLevelChanged);
			if (this.IsEnabled)
			{
				base.Subscriber.EnableOnNormalized();
			}
		}

		protected override void Refresh(UserReadContext user)
		{
			if (!this.IsAvaliable)
			{
				return;
			}
			this.Level.Set(user.Vip.VipLevel);
			this.IsLevelVisible.Set(user.Vip.VipLevel > 0);
			this.IsEnabled.Set(user.Vip.ActiveState != null);
			// Turns on the normalized refresh when a VIP state becomes active after Subscribe has
			// already run.
			if (this.IsEnabled.Value)
			{
				base.Subscriber.EnableOnNormalized();
			}
		}

		protected virtual string GetDateString(TimeSpan timeLeft)
		{
			return FormatHelper.GetDateTimeString(timeLeft, DateFormatModes.Short, false, false, true, false);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			if (!this.IsAvaliable)
			{
				return;
			}
			if (VipWrapper.VipFeatureEnabled(user) && user.Vip.ActiveState != null)
			{
				// Remaining time is the end time minus server UTC now; for example, an end 90
				// seconds ahead gives 90 s, which is formatted and shown.
				TimeSpan timeSpan = user.Vip.ActiveState.EndTime - AppModel.ServerTime.UtcNow;
				if (timeSpan.TotalSeconds > 0)
				{
					this.ActivationTime.Set(this.GetDateString(timeSpan));
					return;
				}
			}
			// Reached when the feature is off, no state is active or the time has run out: the
			// button is marked not enabled and the countdown refresh stops.
			this.IsEnabled.Set(false);
			base.Subscriber.DisableOnNormalized();
		}

		public void OnVipButtonClick()
		{
			bool vipFeatureEnabled;
			using (UserReadContext userReadContext = AppModel.ReadUser())
			{
				vipFeatureEnabled = VipWrapper.VipFeatureEnabled(userReadContext);
			}
			if (vipFeatureEnabled)
			{
				AppViewModel.Forms.Open(FormType.VipStatusForm, new VipStatusContext.State());
			}
		}
	}
}

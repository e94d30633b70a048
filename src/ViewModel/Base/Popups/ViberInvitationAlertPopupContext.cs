/*
 * Shows a countdown until the next Viber invitation is allowed. Refresh closes the popup if no
 * time is set; otherwise it turns on normalized ticks. On each tick the remaining time is
 * recomputed against the user's normalized time and displayed, and the popup closes once the time
 * reaches zero or if the time is no longer set.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Popups
{
	public class ViberInvitationAlertPopupContext : PopupContextRefreshable
	{
		public readonly StringProperty Time = new StringProperty();

		public ViberInvitationAlertPopupContext()
		{
		}

		protected override void Refresh(UserReadContext user)
		{
			if (AppModel.Social.Viber.NextInvitationAvaliable.HasValue)
				Subscriber.EnableOnNormalized();
			else
				Close(true);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			if (AppModel.Social.Viber.NextInvitationAvaliable == null)
			{
				Close(true);
				return;
			}
			// The remaining time is the next-allowed time minus the user's normalized clock.
			var time = AppModel.Social.Viber.NextInvitationAvaliable.Value - user.Normalization.Time;
			// At zero or below, ticks stop and the popup closes; there is no return here, so Time
			// is still set once afterwards.
			if (time.TotalSeconds <= 0)
			{
				Subscriber.DisableOnNormalized();
				Close(true);
			}
			Time.Set(FormatHelper.GetDateTimeString(time, DateFormatModes.Full));
		}
	
		public void OnClose()
		{
			Close(false);
		}
	}
}

/*
 * Shows a countdown to the state's deadline, measured against server time, and lets the player
 * jump to the aggressive pack form. Set stores the deadline and shows the first value.
 * RefreshOnNormalized recomputes the remaining time from the stored deadline on later refreshes.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.AggressivePackItems;

namespace Assets.ViewModel.Base.Popups
{
	public class ConstructionWorkerPopupContext : PopupContextRefreshable<ConstructionWorkerPopupContext.State>
	{
		public readonly StringProperty Time = new StringProperty();

		private DateTime _timeDeadLine;

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			TimeSpan leftTime = _timeDeadLine - AppModel.ServerTime.UtcNow;
			Time.Set(FormatHelper.GetDateTimeString(leftTime, DateFormatModes.Short, false, false, false, false));
		}

		protected override void Set()
		{
			base.Set();

			_timeDeadLine = CurrentState.TimeDeadLine;
			TimeSpan leftTime = _timeDeadLine - AppModel.ServerTime.UtcNow;
			Time.Set(FormatHelper.GetDateTimeString(leftTime, DateFormatModes.Short, false, false, false, false));
		}

		public void OpenAggressivePack()
		{
			// The popup closes before the form opens, and the form is asked to show its back
			// button.
			Close(false);
			AppViewModel.Forms.Open(FormType.AggressivePackItemsForm, new AggressivePackFormContext.State {ShowBackButton = true});
		}

		public class State
		{
			public DateTime TimeDeadLine;
			public UserRef<QuestState> AggressivePackState;
		}
	}
}

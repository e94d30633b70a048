/*
 * Level-up popup: Set shows the new level and the experience, then lists the prize for the gained
 * levels as trophy contexts in reverse order. ClosePopup runs the base close, then the state's
 * optional callback.
 */
using System;
using System.Linq;

using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.Questinfo;

namespace Assets.ViewModel.Base.Popups
{
	public class LevelUpContext : PopupContext<LevelUpContext.State>
	{
		public class State
		{
			public int OldLevel;
			public int NewLevel;
			public long Experience;

			public Action Callback;
		}

		public readonly StringProperty Level = new StringProperty();
		public readonly StringProperty Text  = new StringProperty();
		public readonly Collection<TrophyItemRegularContext> Gifts = new Collection<TrophyItemRegularContext>();

		protected override void Set()
		{
			Level.Set(CurrentState.NewLevel);
			Text.Set(CurrentState.Experience);

			// The range starts one above the old level: going from 4 to 6 passes 5 and 6.
			var userPrize = StaticData.Current.UserLevelData.GetPrize(CurrentState.OldLevel + 1, CurrentState.NewLevel);

			using (var user = AppModel.ReadUser())
			{
				Gifts.Set(user, Enumerable.Reverse(TrophiesHelper.GetTrophyItemContexts(user, userPrize)));
			}
		}

		public override void ClosePopup()
		{
			// The callback runs only after the base close and is skipped when null.
			base.ClosePopup();

			if (CurrentState.Callback != null)
			{
				CurrentState.Callback();
			}
		}
	}
}

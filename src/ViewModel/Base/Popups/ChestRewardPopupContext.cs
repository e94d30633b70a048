/*
 * Fills the chest reward popup with the trophy items of the alliance mission prize at the state's
 * chest index, or closes the popup when that prize can't be resolved. ChestIndex picks a pack id
 * from the per-step list, that id picks a bonus pack, and the pack's trophies are built inside a
 * user read context.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.Questinfo;

namespace Assets.ViewModel.Base.Popups
{
	public class ChestRewardPopupContext : PopupContext<ChestRewardPopupContext.State>
	{
		public readonly Collection<TrophyItemRegularContext> Items = new Collection<TrophyItemRegularContext>();

		public void OnClose()
		{
			AppViewModel.Popups.CloseSync(PopupType.ChestRewardPopup);
		}

		protected override void Set()
		{
			ProcessAllianceMission();
		}

		private void ProcessAllianceMission()
		{
			// An index equal to or past the step count has no pack; for example, index 3 with
			// three steps closes the popup.
			if (CurrentState.ChestIndex >= StaticData.Current.AllianceData.MissionItemIdByStep.Count)
			{
				OnClose();
				return;
			}

			int packageId = StaticData.Current.AllianceData.MissionItemIdByStep[CurrentState.ChestIndex];
			UserPrize package = StaticData.Current.BlackMarketData.StaticBonusPacks[packageId];
			if (package == null)
			{
				OnClose();
				return;
			}

			using (UserReadContext user = AppModel.ReadUser())
			{
				Items.Set(user, TrophiesHelper.GetTrophyItemContexts(user, package));
			}
		}

		public class State
		{
			public int ChestIndex;
		}
	}
}

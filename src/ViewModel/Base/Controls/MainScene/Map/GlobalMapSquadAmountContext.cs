/*
 * Shows how many attack, recon and caravan squads are moving against the technology limit for
 * each, as "moving/limit" strings, refreshed whenever a unit changes state.
 */
namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
	using Assets.Model.Base.Gameplay;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;

	public class GlobalMapSquadAmountContext : RefreshableContext
	{
		public readonly StringProperty AttackStringPropertyAmount = new StringProperty();
		public readonly StringProperty IntelligenceSquadAmount = new StringProperty();
		public readonly StringProperty TradingSquadAmount = new StringProperty();

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Units.OnUnitStateChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			var limit = user.Technologies.GetMovingUnitCountLimit();

			// Example: 2 moving attacks with a limit of 5 give "2/5".
			AttackStringPropertyAmount.Set($"{user.Units.GetMovingAttacksCount()}/{limit.AttackCount}");
			IntelligenceSquadAmount.Set($"{user.Units.GetMovingReconCount()}/{limit.ReconCount}");
			TradingSquadAmount.Set($"{user.Units.GetMovingCaravansCount()}/{limit.CaravansCount}");
		}
	}
}

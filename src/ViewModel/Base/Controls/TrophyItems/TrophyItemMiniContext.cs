/*
 * Runs the regular troop and boost setup, then overwrites Value with the raw Count or StringValue,
 * and for boosts also refills ItemsQuantity.
 */
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.ViewModel.Base.Controls.TrophyItems
{
	public class TrophyItemMiniContext : TrophyItemRegularContext
	{
		protected override void SetTroopItem()
		{
			base.SetTroopItem();
			Value.Set(Params.Count);
		}
		
		protected override void SetBoostItem()
		{
			base.SetBoostItem();
			ItemsQuantity.Set(GetFormatedValue(Params.Count));
			Value.Set(Params.StringValue);
		}
    }
}

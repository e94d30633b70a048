/*
 * Fills a bindable row showing one troop-type bonus: a localized troop title, a signed percentage
 * text and a flag telling attack bonuses from other bonuses. Set writes all three properties and
 * returns the same instance, so callers can create and fill an item in one expression.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using BaseLocalizer = Assets.Model.Base.Common.Localization.Localizer;

namespace Assets.ViewModel.Nords.Forms.UserInfo
{
	public class BonusTypeItem : SimpleContext
	{
		public readonly BoolProperty AttackBonus = new BoolProperty();
		public readonly StringProperty Title = new StringProperty();
		public readonly StringProperty Value = new StringProperty();

		public BonusTypeItem Set(int troopType, double value, bool isAttackBonus)
		{
			AttackBonus.Set(isAttackBonus);
			// The double is formatted as is, with no rounding, so 12.5 becomes "+12.5%" and 10
			// becomes "+10%".
			Value.Set(string.Format("+{0}%", value));

			// Only troop types 0, 1, 2 and 4 have titles; for any other value Title keeps whatever
			// an earlier Set call stored.
			switch (troopType)
			{
				case 0:
					Title.Set(BaseLocalizer.Instance.Localize("forms-common-troopsGroupIdInfantry"));
					break;
				case 1:
					Title.Set(BaseLocalizer.Instance.Localize("forms-common-troopsOrderIdArmoured"));
					break;
				case 2:
					Title.Set(BaseLocalizer.Instance.Localize("forms-common-troopsOrderIdArtillery"));
					break;
				case 4:
					Title.Set(BaseLocalizer.Instance.Localize("forms-common-troopsOrderIdAerospace"));
					break;
			}

			return this;
		}
	}
}

/*
 * Fills one row of the alliance mission step-bonus list: a localized chest title chosen from the
 * step's black market item id, that chest's reward items, whether the step is already earned, the
 * step's points threshold and whether the row is the last one. AllianceMissionInfoContext creates
 * one of these per mission step and calls Set once with every value.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.AllianceMissionForm
{
	public class AllianceMissionBonusItemContext : SimpleContext
	{
        /// <summary>
        /// True only for the final step row; the caller passes i == count - 1.
        /// </summary>
        public readonly BoolProperty LastElemenet = new BoolProperty();
        public readonly BoolProperty StepBonusState = new BoolProperty();
        public readonly DoubleProperty Points = new DoubleProperty();
        public readonly StringProperty ChestName = new StringProperty();
        public readonly AllianceMissionChestContext Chest = new AllianceMissionChestContext();

        public void Set(UserReadContext user, bool earned, double points, BlackMarketItemId itemId, int index, bool isLast)
        {
            // The four step pack ids map to the type1 to type4 chest titles, and any other id
            // falls back to the type1 title, so ChestName is never left unset.
            switch (itemId)
            {
                case BlackMarketItemId.StaticBonusPackAllianceMissionStep1:
                    ChestName.Set(Model.Base.Common.Localization.Localizer.Instance.Localize("forms-allianceMissionForm-chestType-type1"));
                    break;
                case BlackMarketItemId.StaticBonusPackAllianceMissionStep2:
                    ChestName.Set(Model.Base.Common.Localization.Localizer.Instance.Localize("forms-allianceMissionForm-chestType-type2"));
                    break;
                case BlackMarketItemId.StaticBonusPackAllianceMissionStep3:
                    ChestName.Set(Model.Base.Common.Localization.Localizer.Instance.Localize("forms-allianceMissionForm-chestType-type3"));
                    break;
                case BlackMarketItemId.StaticBonusPackAllianceMissionStep4:
                    ChestName.Set(Model.Base.Common.Localization.Localizer.Instance.Localize("forms-allianceMissionForm-chestType-type4"));
                    break;
                default:
                    ChestName.Set(Model.Base.Common.Localization.Localizer.Instance.Localize("forms-allianceMissionForm-chestType-type1"));
                    break;
            }
            
            // The chest gets the same item id, which it uses to look up this step's bonus pack
            // items.
            Chest.Set(user, index, itemId);
            StepBonusState.Set(earned);
            Points.Set(points);
            LastElemenet.Set(isLast);
        }
	}
}

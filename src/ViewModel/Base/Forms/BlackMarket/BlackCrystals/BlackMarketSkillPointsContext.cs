/*
 * View model for buying skill points with black crystals. Set stores the count and prices the
 * offer from static data. OnBuy sends the purchase command for that count once the price check
 * passes.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BlackMarket.BlackCrystals
{
    public class BlackMarketSkillPointsContext : SimpleContext, ISettableContext<int>
    {
        private int _extraSkills;

        public readonly BlackMarketItemPriceContext ItemPrice = new BlackMarketItemPriceContext();
        public readonly IntProperty SkillsCount = new IntProperty();

        /// <summary>
        /// The shown price is the static per-skill-point price and is not multiplied by count; the
        /// tab's default list passes 1.
        /// </summary>
        public void Set(int count = 1)
        {
            _extraSkills = count;
            SkillsCount.Set(count);
            ItemPrice.Set(Resources.FromBlackCrystals(StaticData.Current.BlackMarketData.SkillPointBlackCrystalPrice));
        }

        public void OnBuy()
        {
            if (!BlackMarketItemHelper.CheckPrice(ResourceTypeId.BlackCrystals, ItemPrice.Price))
                return;
            new BuySkillPointsCmd(_extraSkills).Execute();
        }
    }
}

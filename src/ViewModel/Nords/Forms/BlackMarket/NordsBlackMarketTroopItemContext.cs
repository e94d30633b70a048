/*
 * Troop offer in the black market. On refresh it fills the buy context, the required objects, the
 * name and the tech level from the troop type. It also recomputes the gold price whenever the buy
 * selector's quantity changes.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using static Assets.ViewModel.Base.AppViewModel;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket.TroopItems;
using Assets.ViewModel.Base.Forms.UnitInfo;

namespace Assets.ViewModel.Nords.Forms.BlackMarket
{
    public class NordsBlackMarketTroopItemContext : BlackMarketTroopsItemContext
    {
        public readonly UnitRequiredObjectsContext RequiredObjectsContext = new UnitRequiredObjectsContext();
        public readonly UnitInfoBlackMarketContext BuyContext = new UnitInfoBlackMarketContext();
        public readonly IntProperty Level = new IntProperty();

        protected override void Initialize(UserReadContext user)
        {
            base.Initialize(user);

            // Subscribed in Initialize, so each change of the purchase quantity recalculates the
            // displayed price.
            BuyContext.InputSelectorValue.OnChange += InputSelectorValueOnChange;
        }

        protected override void Refresh(UserReadContext user)
        {
            base.Refresh(user);

            if (Type.Value == null)
                return;

            BuyContext.Set(Type.Value);
            RequiredObjectsContext.Set(user, Type.Value, UnitInfoContext.UnitSource.BlackMarket);

            Name.Set(Type.Value.Name);

            // A troop with no tech level is shown as level 0.
            int lvl = TroopsHelper.GetTroopTechLevel(user, Type.Value) ?? 0;
            Level.Set(lvl);

        }

        private void InputSelectorValueOnChange()
        {
            IntProperty selector = BuyContext.InputSelectorValue;
            // The price scales linearly with quantity; for example, a unit price of 50 with a
            // selector of 3 gives 150. When an original price exists, the old price is scaled the
            // same way.
            GoldMoneyCount.Set(PriceInGoldMoney * selector);
            if(OriginalPrice != null)
                ItemPrice.SetOldPrice(Model.Base.Gameplay.Common.Resources.FromGoldMoney(OriginalPrice.GoldMoney * selector));
            
        }

       
    }
}

/*
 * Shows an inventory key's title, price, race index and rarity, taken from black-market static
 * data by the type id in State on each Refresh; OnClose only closes the popup.
 */
namespace Assets.ViewModel.Nords.Popups
{
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
    using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.ViewModel.Base;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Navigation;
    using Assets.ViewModel.Base.Controls;

    internal class InventoryKeyBuyingPopupContext : PopupContextRefreshable<InventoryKeyBuyingPopupContext.State>
    {
        public readonly ResourcesContext Price = new ResourcesContext();
        public readonly IntProperty KeyRace = new IntProperty();
        public readonly IntProperty KeyRarity = new IntProperty();
        public readonly StringProperty Title = new StringProperty();

        protected override void Refresh(UserReadContext user)
        {
            // An unknown type id leaves every property as the last refresh set it.
            var item = StaticData.Current.BlackMarketData.GetType(this.CurrentState.TypeId);
            if (item == null)
            {
                return;
            }

            this.Title.Set(item.Name);

            this.Price.Set(item.GetPrice(user), string.Empty);
            // Maps the key's required technology to a race index. The three factory kinds give 1,
            // ArtillerySystemsCenter gives 2, Barracks gives 0 and AerospaceComplex gives 3. Any
            // other technology leaves KeyRace unchanged.
            switch ((TechnologyTypeId)item.InventoryKeyData.RequiredTechnology)
            {
                case TechnologyTypeId.MotorizedInfantryFactory:
                    this.KeyRace.Set(1);
                    break;
                case TechnologyTypeId.ArmouredUnitsFactory:
                    this.KeyRace.Set(1);
                    break;
                case TechnologyTypeId.TacticalMissilesTroopsFactory:
                    this.KeyRace.Set(1);
                    break;
                case TechnologyTypeId.ArtillerySystemsCenter:
                    this.KeyRace.Set(2);
                    break;
                case TechnologyTypeId.Barracks:
                    this.KeyRace.Set(0);
                    break;
                case TechnologyTypeId.AerospaceComplex:
                    this.KeyRace.Set(3);
                    break;
            }

            // Rarity reaches the view as the enum's integer value.
            this.KeyRarity.Set((int)item.InventoryKeyData.Rareness);
        }

        public void OnClose()
        {
            this.Close(false);
        }

        public class State
        {
            public int TypeId;
        }
    }
}

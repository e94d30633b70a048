/*
 * Unit shop entry that, on each refresh, fills its buy context, required objects, required tech
 * level and name from the unit type left in Type by the base refresh.
 */
using Assets.ViewModel.Base.Forms.UnitInfo;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.UnitShop;

namespace Assets.ViewModel.Nords.Forms.UnitShop
{
    public class NordsUnitShopItemContext : UnitShopItemContext
    {
        public readonly IntProperty TechLevel = new IntProperty();

        public readonly UnitRequiredObjectsContext RequiredObjectsContext = new UnitRequiredObjectsContext();

        public readonly UnitInfoDefaultContext BuyContext = new UnitInfoDefaultContext();

        protected override void Refresh(UserReadContext user)
        {
            base.Refresh(user);

            // Without a unit type the refresh stops here, and the extra properties keep their
            // previous values.
            if (Type.Value == null) return;
            var type = Type.Value;

            //NOTE Сетим покупалку

            BuyContext.Set(type, TroopsOwnerType.Own, false, false);

            //NOTE Сетим необходимые объекты
            RequiredObjectsContext.Set(user, type, UnitInfoContext.UnitSource.Default);

            //NOTE Сетим необходимый уровень технологии
            var techLevel = TroopsHelper.GetTroopTechLevel(user, type);
            // A unit for which TroopsHelper reports no tech level, as null, shows level 0.
            TechLevel.Set(techLevel == null ? 0 : techLevel.Value);

            //NOTE Сетим имя
            Name.Set(type.Name);
        }
    }
}

/*
 * Unit shop that changes only the tab factory from its base: each tab is a
 * NordsUnitShopTabContext, which fills its list with Nords unit items.
 */
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.UnitInfo;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.UnitShop;


namespace Assets.ViewModel.Nords.Forms.UnitShop
{

    public class NordsUnitShopContext : UnitShopBaseContext
    {
        protected override ITabContext<Tab> CreateUnitShopTabContext(Tab tab)
        {
            return new NordsUnitShopTabContext(tab);
        }
    }
}

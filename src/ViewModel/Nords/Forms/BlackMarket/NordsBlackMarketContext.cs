/*
 * Supplies the Nords tab contexts to the base black market form. The items, troops, hospital,
 * resources and hero tabs each get a concrete context.
 */
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.BlackMarket.Hospital;

namespace Assets.ViewModel.Nords.Forms.BlackMarket
{
    public class NordsBlackMarketContext : BlackMarketBaseContext
    {
        protected override ITabContext<Categories> CreateItemsTab()
        {
            return new NordsItemsTabContext();
        }

        protected override ITabContext<Categories> CreateTroopslTab()
        {
            return new NordsBlackMarketTroopsContext();
        }

        protected override ITabContext<Categories> CreateHospitalTab()
        {
            return new HospitalTabContext();
        }

        /// <summary>
        /// No context is created for the proto crystals tab in this form.
        /// </summary>
        protected override ITabContext<Categories> CreateProtoCrystalsTab()
        {
            return null;
        }

        protected override ITabContext<Categories> CreateResourcesTab()
        {
            return new NordsResourcesContext();
        }

        protected override ITabContext<Categories> CreateHeroTab()
        {
            return new NordsBlackMarketHeroContext();
        }
    }
}

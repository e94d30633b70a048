/*
 * Builds the Nords black market troops tab from three sub-tabs. They are a strategy troops tab and
 * troops tabs for the attacking and defensive categories, passed to the base in that order.
 */
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Nords.Forms.BlackMarket.Troops;

namespace Assets.ViewModel.Nords.Forms.BlackMarket
{
    public class NordsBlackMarketTroopsContext : BlackMarketTroopsContext
    {
        public NordsBlackMarketTroopsContext()
            : base(
            new NordsBlackMarketStrategyTroopsTabContext(),
            new NordsBlackMarketTroopsTabContext(Categories.AttackingTroops),
            new NordsBlackMarketTroopsTabContext(Categories.DefensiveTroops))
        {
              
        }
    }
}

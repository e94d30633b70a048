/*
 * Nords chest item that inherits BlackMarketChestItemContext unchanged.
 */
using Assets.ViewModel.Base.Forms.BlackMarket.OwnItems;

namespace Assets.ViewModel.Nords.Forms.BlackMarket.Chests
{
    class NordsBlackMarketChestItemContext : BlackMarketChestItemContext
    {
    }
}

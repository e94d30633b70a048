using Assets.ViewModel.Base.Forms.BlackMarket.OwnItems;
using Assets.ViewModel.Base.Controls.Popup;

namespace Assets.ViewModel.Nords.Forms.BlackMarket.Chests
{
    class NordsBlackMarketChestItemContext : BlackMarketChestItemContext
    {
    }
}

/*
 * Refresh recounts this item from the user's black market, stores the count, and then updates the
 * displayed amount and parameters from it.
 */
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Forms.BlackMarket.GemChestRemoval;

namespace Assets.ViewModel.Nords.Forms.BlackMarket.Gems
{
    class NordsBlackMarketGemChestRemovalItemContext : BlackMarketGemChestRemovalItemContext
    {
        protected override void Refresh(UserReadContext user)
        {
            Count = user.BlackMarket.GetItemsCount(BaseItem);
            SetAmount(Count);
            SetParameters(user);
        }
    }
}

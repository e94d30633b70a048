/*
 * Refresh shows the item's own Count for owned items, otherwise the user's invitation construction
 * blocks, then updates parameters.
 */
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;

namespace Assets.ViewModel.Nords.Forms.BlackMarket.Misc
{
    public class NordsBlackMarketConstructionItemContext : BlackMarketConstructionItemContext
    {
        protected override void Refresh(UserReadContext user)
        {
            SetAmount(IsOwnItem ? Count : user.Invitation.ConstructionBlocks);
            SetParameters(user);
        }
    }
}

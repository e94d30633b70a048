/*
 * Shows the prize list and crystal price of a bluelight bonus pack, picked by its black-market
 * item id from static data. When the item, its bonus data or its prize is missing, Refresh leaves
 * every property unchanged.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.Questinfo;

namespace Assets.ViewModel.Base.Popups
{
public class BluelightChestRewardPopupContext : PopupContextRefreshable<BluelightChestRewardPopupContext.State>
{
    public readonly Collection<TrophyItemRegularContext> Content = new Collection<TrophyItemRegularContext>();
    public readonly BoolProperty OpenReward = new BoolProperty();
    public readonly StringProperty TotalValue = new StringProperty();

    protected override void Refresh(UserReadContext user)
    {
        var item = StaticData.Current.BlackMarketData.GetType(CurrentState.BlackMarketItemId);
        if (item == null || item.BluelightBonusData == null || item.BluelightBonusData.Prize == null)
        {
            return;
        }
        // TotalValue is the pack's PriceCrystals from static data, not a sum over the listed
        // prizes.
        TotalValue.Set(item.BluelightBonusData.PriceCrystals);
        Content.Set(user, TrophiesHelper.GetTrophyItemContexts(user, item.BluelightBonusData.Prize));
    }

    public void OnClose()
    {
        // Closes without any callback, since State carries none.
        Close(false);
    }

    public class State
    {
        public int BlackMarketItemId;
    }
}
}

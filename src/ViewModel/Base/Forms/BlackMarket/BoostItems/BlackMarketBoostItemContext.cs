/*
 * Fills the display properties of a black-market boost item and handles buying it. Refresh sets
 * the amount and then calls SetParameters. SetParameters first applies any booster discount, then
 * uses BaseItem.BoostData.SpeedUpCoeficient to decide whether the item is a travel boost or a
 * construction boost. Both branches fill the same title and value properties, but from different
 * helper sources. Buying goes through the base confirmation popup, which then sends
 * BuyBlackMarketItemCmd.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Forms.BlackMarket.BoostItems
{
    /// <summary>
    /// The JetBrains annotation tells code inspection that the class and all its members are used
    /// implicitly, so they are not reported as unused.
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class BlackMarketBoostItemContext : BlackMarketItemBaseContext
    {
        #region Fields

        public readonly BoolProperty IsTravelBoost = new BoolProperty();
        public readonly IntProperty AccelerationIconId = new IntProperty();
        public readonly IntProperty TravelBoostIconId = new IntProperty();
        public readonly StringProperty AccelerationTitle = new StringProperty();
        public readonly StringProperty AccelerationValue = new StringProperty();
        public readonly StringProperty Acceleration = new StringProperty();

        #endregion
        
        #region Init

        #endregion

        #region Public methods

        #endregion

        #region Protected and Private methods

        protected virtual void SetParameters(UserReadContext user)
        {
            CheckDiscountAndGetActualPrice(user, StaticDiscountTypeId.Boosters);
            // A coefficient above zero marks a travel boost; zero or a negative value takes the
            // construction branch.
            IsTravelBoost.Set(BaseItem.BoostData.SpeedUpCoeficient > 0);
            if (IsTravelBoost)
            {
                var sendingTroopsBoostValues = BlackMarketItemHelper.GetSendingTroopsBoostValues(BaseItem);
                // If the helper returns no troop-sending values, the travel branch falls back to
                // the construction header and construction time, and sets the travel icon to 0.
                AccelerationTitle.Set(sendingTroopsBoostValues == null
                                          ? Localizer.Instance.Localize("forms-blackMarket-items-constructionBoostHeader")
                                          : sendingTroopsBoostValues.BoostName);
                AccelerationValue.Set(sendingTroopsBoostValues == null
                                          ? BlackMarketItemHelper.GetConstructionTimeAcceleration(BaseItem)
                                          : BlackMarketItemHelper.GetSendingTroopsBoostValues(BaseItem).BoostExplanation);
                TravelBoostIconId.Set(sendingTroopsBoostValues == null ? 0 : sendingTroopsBoostValues.IconId);
            }
            else
            {
                AccelerationTitle.SetLocalizedValue("forms-blackMarket-items-constructionBoostHeader");
                AccelerationValue.Set(BlackMarketItemHelper.GetConstructionTimeAcceleration(BaseItem));
                AccelerationIconId.Set(BlackMarketItemHelper.GetAccelerationBoostIconId(BaseItem));
            }
            // Construction boosts reuse the text just stored in AccelerationValue; travel boosts
            // show the troop boost percent instead.
            Acceleration.Set(!IsTravelBoost ? AccelerationValue : BlackMarketItemHelper.GetTroopBoostPercent(BaseItem));
        }

        protected override void Refresh(UserReadContext user)
        {
            SetAmount(Count);
            SetParameters(user);
        }

        protected override void BuyItem()
        {
            OpenBuyingConfirmationPopup(ExcecuteBuyCommand);
        }

        private void ExcecuteBuyCommand()
        {
            var cmd = new BuyBlackMarketItemCmd(BaseItem.Id);
            cmd.IfFinished(x => MarkAsDirty()).Execute();
        }

        #endregion
    }
}

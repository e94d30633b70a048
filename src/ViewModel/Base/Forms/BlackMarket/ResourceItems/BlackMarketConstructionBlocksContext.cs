/*
 * Presents construction blocks in the black market, either from the player's storage or for
 * purchase, with a slider that selects how many to buy. Set resets the selection and configures
 * the slider from the unit price. Refresh runs whenever the user's black-market items change: it
 * updates the amount and decides whether the price, use button and slider are visible. Slider
 * changes rescale the shown price, and buying confirms the scaled price before it sends the
 * purchase command.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems
{
    public class BlackMarketConstructionBlocksContext : BlackMarketItemBaseContext
    {
        #region Properties

        public readonly SliderControlContext Slider = new SliderControlContext();

        public readonly StringProperty ResourceKitTitle = new StringProperty();
        public readonly BoolProperty SliderVisibility = new BoolProperty();

        /// <summary>
        /// The number of blocks chosen on the slider. It is reset to 0 in Set and treated as at
        /// least 1 whenever a price is scaled or a purchase is made.
        /// </summary>
        protected int SelectedAmount;

        #endregion

        #region Init/Subscribe

        public override void Set(Parameters value)
        {
            base.Set(value);

            ResourceKitTitle.Set(BaseItem.Name);

            SelectedAmount = 0;

            Slider.Set(BaseItemPrice, SliderSelectableType.ConstructionBlock);

            MarkAsDirty();
        }

        protected virtual void SetParameters(UserReadContext user)
        {
            ResourceKitTitle.Set(BaseItem.Name);

            // Without construction points data, only the title is updated and the slider and
            // buttons keep their previous state.
            if (BaseItem.ConstructionPointsData == null)
                return;

            Slider.Reset(user);

            var availableToBuyResourceKitsQuantity = 
                StaticData.Current.GetAvailableForBuyingConstructionBlocksQuantity(user);
            
            // Acting on the item is possible only while the logistics center is below its max
            // level and at least one block can still be bought.
            var buttonVisibility = !IsMaxLevelReached(user) && availableToBuyResourceKitsQuantity > 0;

            if (!buttonVisibility)
                ItemPrice.ShowPrice.Set(false);

            StorageUseButtonVisibility.Set(buttonVisibility && IsOwnItem);

            // The slider appears only for shop items, not owned ones, when more than one block is
            // available and the gold covers at least two units.
            SliderVisibility.Set(!IsMaxLevelReached(user) && availableToBuyResourceKitsQuantity > 1 &&
                                 !IsOwnItem && IsEnoughGoldMoney(BaseItem.GetPrice(user).GoldMoney,
                                     user.RawGameData.Account.Resources.GoldMoney));
        }

        protected override void Subscribe(UserReadContext user)
        {
            // The slider handler is attached here, on subscription, and not in Set.
            Slider.OnSelectedValueChanged += OnSelectionChanged;
            
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Owned items show the stored count, while shop items show the user's invitation
            // construction blocks.
            SetAmount(IsOwnItem ? Count : user.Invitation.ConstructionBlocks);
            
            SetParameters(user);
        }

        private bool IsMaxLevelReached(UserReadContext user)
        {
            // The level check uses the logistics center building; a sector without one is treated
            // as not at max level.
            var constructionBlock = user.Sector.Buildings.FirstOrDefault(b => b.TypeId == BuildingTypeId.BuildingIdLogisticsCenter);

            if (constructionBlock == null)
                return false;

            return constructionBlock.Level == constructionBlock.MaxLevel;
        }

        private void OnSelectionChanged(int itemsAmount)
        {
            // A slider value of 0 or less becomes 1, so the price never scales to zero.
            SelectedAmount = itemsAmount <= 0 ? 1 : itemsAmount;

            ItemPrice.Set(Resources.Scale(BaseItemPrice, SelectedAmount), IsOwnItem);
        }
        
        private static bool IsEnoughGoldMoney(double itemPrice, double userGoldMoney)
        {
            // Truncates the number of affordable units. For example, 250 gold at a price of 100
            // gives 2, which is enough, while 199 gives 1, which is not.
            var maxItemsToBuy = (int) (userGoldMoney / itemPrice);

            return maxItemsToBuy > 1;
        }

        #endregion

        #region Buying and using

        protected override void BuyItem()
        {
            if (BaseItem == null)
                return;

            // Uses the same at-least-one rule as the slider, so buying without touching the slider
            // purchases one block.
            var itemsCount = SelectedAmount <= 0 ? 1 : SelectedAmount;

            AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup,PurchaseConfirmationContext.State.MakePurchaseConfirmation(Resources.Scale(BaseItemPrice, itemsCount), () => Buy(itemsCount)));
        }

        private void Buy(int count)
        {
            new BuyBlackMarketItemCmd(BaseItem.Id, true, count)
                .IfOk(cmd => MarkAsDirty())
                .Execute();
        }

        protected override void UseItem()
        {
            new ActivateBlackMarketItemCmd(ItemId)

                .IfOk(cmd => 
                {
                    // Update contexts state
                    MarkAsDirty();
                })

                .Execute();
        }

        #endregion
    }
}

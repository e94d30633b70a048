/*
 * Row view model for one sector skin. Set stores the skin type and marks the row dirty, and
 * Refresh fills the name, defence bonus, price and button state from the user's sector skin data.
 * The button state is Discard for the skin currently in use, Apply for a purchased skin, and Get
 * otherwise. OnClickCallback acts on that state. Get checks the price through MiniBankHelper, asks
 * for confirmation, then buys the skin and selects it. Apply selects the skin. Discard sends a
 * select with -1. The row also subscribes to the sector's skin-change event.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.BlackMarket.MiscItems
{
    public class BlackMarketSectorSkinsItemContext : RefreshableContext, ISettableContext2<SectorSkinType>
    {
        /// <summary>
        /// State stores these values cast to int. Their lowercased names also form the button-text
        /// localization keys, so renaming a value changes the key it looks up.
        /// </summary>
        private enum ButtonState
        {
            Get,
            Apply,
            Discard
        }
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty DefenceBonus = new StringProperty();
        public readonly StringProperty GoldMoneyCount = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();
        public readonly BoolProperty IsAlreadyBought = new BoolProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty State = new IntProperty();
        public readonly Property<SectorSkinType> Type = new Property<SectorSkinType>();

        /// <summary>
        /// Only stores the type and marks the row dirty; all display values are computed in the
        /// next Refresh.
        /// </summary>
        public void Set(UserReadContext user, SectorSkinType type)
        {
            Type.Set(type);
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Sector.OnSkinChanged);
        }

        /// <summary>
        /// Refreshes the item on the next update.
        /// </summary>
        public void RefreshData()
        {
            MarkAsDirty();
        }

        protected override void Refresh(UserReadContext user)
        {
            TypeId.Set(Type.Value.Id);
            Name.Set(Type.Value.NameLocalized);
            // When a skin has no defence bonus, DefenceBonus is not set and keeps its earlier
            // text.
            if (Type.Value.DefenceBonusPoints != null)
                DefenceBonus.Set(string.Format("+{0}", Type.Value.DefenceBonusPoints.Value));
            GoldMoneyCount.Set(Type.Value.Price.GoldMoney);

            // -1 means no current skin, the same value the clear command sends.
            int currentSkinTypeId = -1;
            var purchasedSkinTypes = user.Sector.SkinData == null ? null : user.Sector.SkinData.PurchasedSkinTypeIds;
            if (user.Sector.SkinData != null)
            {
                currentSkinTypeId = user.Sector.SkinData.CurrentSkinTypeId;
				purchasedSkinTypes = user.Sector.SkinData.PurchasedSkinTypeIds;
            }

            // The current skin is checked first, so the skin in use shows Discard even though it
            // is also in the purchased list.
            if (currentSkinTypeId == Type.Value.Id)
            {
                State.Set((int)ButtonState.Discard);
                IsAlreadyBought.Set(true);
            }
            else if (purchasedSkinTypes != null && purchasedSkinTypes.Contains(Type.Value.Id))
            {
                State.Set((int)ButtonState.Apply);
                IsAlreadyBought.Set(true);
            }
            else
            {
                State.Set((int)ButtonState.Get);
                IsAlreadyBought.Set(false);
            }

            // For example, the Apply state looks up "forms-blackMarket-sectorSkins-apply".
            ButtonText.SetLocalizedValue(string.Format("forms-blackMarket-sectorSkins-{0}",
                                                       ((ButtonState) State.Value).ToString().ToLower()));
        }

        public void OnClickCallback()
        {
            switch ((ButtonState) State.Value)
            {
                case ButtonState.Get:
                    // The purchase continues to the confirmation popup only when CheckAndOpen
                    // returns true.
                    var result = MiniBankHelper.CheckAndOpen(Type.Value.Price);
                    if (result)
                        ConfirmSectorSkinBuying();
                    break;
                case ButtonState.Apply:
                    var cmd = new SelectSectorSkinCmd(Type.Value.Id);
                    cmd.Execute();
                    break;
                // Covers Discard: selecting -1 removes the current skin.
                default:
                    var clearSkinCmd = new SelectSectorSkinCmd(-1);
                    clearSkinCmd.Execute();
                    break;
            }
        }

        private void ConfirmSectorSkinBuying()
        {
            if (Type == null)
                return;
            AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup,
                                     PurchaseConfirmationContext.State.MakePurchaseConfirmation(
                                         Type.Value.Price, BuyAndUseSkin, null));
        }

        private void BuyAndUseSkin()
        {
            // Selecting the skin only in IfOk means it is applied only after the purchase
            // succeeds.
            var cmd = new BuySectorSkinCmd(Type);
            cmd.IfOk(x =>
                         {
                             var selectCmd = new SelectSectorSkinCmd(Type.Value.Id);
                             selectCmd.Execute();
                         });
            cmd.Execute();
        }
    }
}

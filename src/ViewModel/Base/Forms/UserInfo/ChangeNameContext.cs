/*
 * Runs the flow for changing the user's sector name. On refresh it loads one black market item,
 * found by a fixed type constant, and writes its gold price, name and stock count into bindable
 * properties. On use it rejects the current name and profane names, checks the price only when no
 * item is held, then sends a rename command and turns its result into popups or property changes.
 * The _isForm flag, set through Set, chooses between message boxes and form closing or inline
 * AlertText and closing all popups. _item is filled by Refresh and read later by the use and buy
 * handlers.
 */
using System;
using System.Globalization;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.ProfanityFilter;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
    [Serializable]
    public class ChangeNameContext : RefreshableContext
    {
        /// <summary>
        /// Filled by SetRenameItemData. It stays null when static data has no item of the fixed
        /// type, and then the buy handler does nothing.
        /// </summary>
        [NonSerialized]
        BlackMarketItem _item;
        /// <summary>
        /// ChangeNameFormContext sets this to true. It chooses message boxes over inline AlertText,
        /// and closing the form over closing all popups after success.
        /// </summary>
        [NonSerialized]
        bool _isForm;

        public readonly BoolProperty IsAlreadyUsed = new BoolProperty();
        public readonly BoolProperty ChangingInProgress = new BoolProperty();
        public readonly StringProperty NewName = new StringProperty();
        public readonly StringProperty AvailableVariants = new StringProperty();
        public readonly StringProperty AlertText = new StringProperty();
        public readonly BoolProperty IsBought = new BoolProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty AmountInStock = new StringProperty();
        public readonly LongProperty Price = new LongProperty();

        public ChangeNameContext()
        {
        }

        public void Set(bool isForm)
        {
            _isForm = isForm;
        }

        /// <summary>
        /// Clears the taken-name flag and the typed name each time the context is enabled, so a
        /// previous attempt is not shown again.
        /// </summary>
        protected override void OnEnabled()
        {
            IsAlreadyUsed.Set(false);
            NewName.Set(string.Empty);
        }

        protected override void Refresh([NotNull] UserReadContext user)
        {
            // The alert is cleared before the item data is reloaded, so an old error does not
            // outlive a refresh.
            AlertText.Set(string.Empty);
            SetRenameItemData(user);
        }

        private void SetRenameItemData([NotNull] UserReadContext user)
        {
            const int itemType = 900;
            _item = StaticData.Current.BlackMarketData.GetType(itemType);
            if (_item == null)
                return;

            // Only the gold part of the price is shown, cast to long.
            Price.Set((long)_item.GetPrice(user).GoldMoney);
            Name.Set(_item.Name);
            int amount = user.BlackMarket.GetItemsCount(_item);
            // Example: with amount 3, the form shows the localized in-stock text filled with 3,
            // while the popup shows just "3". The invariant culture formats the number the same
            // way in every locale.
            string amountText = _isForm
                ? Localizer.Instance.Localize("forms-blackMarket-items-inStock", amount)
                : amount.ToString(CultureInfo.InvariantCulture);
            AmountInStock.Set(amountText);
            // True when at least one item is held, which later lets OnUseItem skip the money
            // check.
            IsBought.Set(amount > 0);
        }

        public void OnUseItem()
        {
            // The user context is disposed right after the same-name comparison, because nothing
            // later in the method reads it.
            using (var user = AppModel.ReadUserOrUseCurrent())
                if (user.Sector.Name == NewName)
                {
                    if (_isForm)
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-changeName-sameName"));
                    else
                        AlertText.Set(Localizer.Instance.Localize("popup-changeName-sameName"));
                    return;
                }

            if (!ProfanityManager.CheckUserName(NewName))
            {
                ShowWrongNamePopup();
                return;
            }

            // If the item is held, no money check is made. Otherwise a false result from
            // MiniBankHelper.CheckAndOpen stops the rename.
            bool priceIsChecked = IsBought || MiniBankHelper.CheckAndOpen(_item.GetPrice());
            if (!priceIsChecked)
                return;
            // The second argument is true exactly when no item is in stock.
            TrySetSectorNameCmd cmd = new TrySetSectorNameCmd(NewName, !IsBought);
            cmd.IfStarting(command =>
                {
                    ChangingInProgress.Set(true);
                    // Blocks user editing while the command runs. The IfFinished handler unblocks
                    // it again.
                    AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
                })
                .IfOk(command =>
                {
                    var localCmd = (TrySetSectorNameCmd)command;
                    ChangingInProgress.Set(false);
                    // The server result is checked in this order: invalid name, then taken name
                    // with suggested alternatives, then success.
                    if (localCmd.Dto.InvalidName)
                    {
                        ShowWrongNamePopup();
                        return;
                    }
                    else if (localCmd.Dto.Taken)
                    {
                        IsAlreadyUsed.Set(true);
                        AvailableVariants.Set(ComposeAvailableNames(localCmd.Dto.AlternativeNames));
                        return;
                    }
                    else
                        IsAlreadyUsed.Set(false);

                    if (!_isForm)
                        AppViewModel.CloseAllPopups();
                    else
                    {
                        AppViewModel.Alerts.OpenSync(PopupType.AlertPopup, new AlertPopupContext.State
                            {
                                Buttons = DialogResult.Ok,
                                Message = Localizer.Instance.Localize("popup-changeName-ok"),
                            });
                        AppViewModel.Forms.CloseSync();
                    }
                })
                .IfError(command =>
                {
                    // A failed command marks the name as taken, but the list of alternatives is
                    // not updated.
                    IsAlreadyUsed.Set(true);
                    ChangingInProgress.Set(false);
                })
                .IfFinished(command => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                .Execute();
        }

        public void OnBuyButtonClick()
        {
            if (_item == null)
                return;
            // After the purchase is confirmed, one item is bought. On success MarkAsDirty is
            // called so a refresh reloads the stock count.
            AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup, 
                PurchaseConfirmationContext.State.MakePurchaseConfirmation(
                    _item.GetPrice(), new BuyBlackMarketItemCmd(_item.Id, false, 1).IfOk(command => MarkAsDirty()).Execute));
        }

        private void ShowWrongNamePopup()
        {
            if (_isForm)
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-changeName-wrongWords"));
            else
                AlertText.Set(Localizer.Instance.Localize("popups-changeName-wrongWords"));
        }

        [NotNull]
        private string ComposeAvailableNames([CanBeNull] string[] names)
        {
            // A null or empty list gives empty text. Otherwise there is one name per line, e.g.
            // ["a","b"] becomes "a", a newline, then "b".
            if (names == null || names.Length == 0)
                return string.Empty;
            return string.Join(Environment.NewLine, names);
        }
    }
}

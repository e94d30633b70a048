/*
 * Shows black-market items in the VIP category. SetParameters classifies an item by which data
 * block it carries: VIP activator, VIP points, sector update, discard skills or construction
 * workers. From that it picks the icon index, button text, duration and whether the storage use
 * button is shown. Buying an activator is refused while a VIP status is active; any other purchase
 * passes through a confirmation popup into a buy command. VipItemsHelper sends the player to My
 * Items or the Black Market depending on whether a bought activator exists.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.MyItems;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.BlackMarket.VIPItems
{
    public class BlackMarketVipItemContext : BlackMarketItemBaseContext
    {
        public readonly BoolProperty IsActivator = new BoolProperty();
        public readonly BoolProperty IsVipPoint = new BoolProperty();
        public readonly BoolProperty IsMiscItem = new BoolProperty();
        public readonly IntProperty VipIconIndex = new IntProperty();
        public readonly StringProperty BuyButtonText = new StringProperty();
        public readonly StringProperty ActivationTime = new StringProperty();
        public readonly StringProperty PointsQuantity = new StringProperty();
        
        public readonly StringProperty Description = new StringProperty();
        public readonly BoolProperty ShowDescription = new BoolProperty();

        protected virtual void SetParameters(UserReadContext user)
        {
            Name.Set(BaseItem.Name);

            // These flags are set independently, but the chain below picks only one branch, in the
            // order activator, points, sector update, discard skills, workers.
            IsActivator.Set(BaseItem.VipActivatorData != null);
            IsVipPoint.Set(BaseItem.VipPointsData != null);

            IsMiscItem.Set(BaseItem.UpdateSectorData != null || BaseItem.ConstructionWorkersData != null || BaseItem.DiscardSkillsData != null);

            BuyButtonText.SetLocalizedValue(BaseItem.VipActivatorData != null
                ? "forms-blackMarket-items-buttonBuyAndUse"
                : "forms-blackMarket-items-buttonBuy");

            // This defaults to false, so the sector-update and discard-skills items never show the
            // use button.
            var useButtonVisibility = false;
            if (BaseItem.VipActivatorData != null)
            {
                VipIconIndex.Set(GetActivatorIconIndex());
                useButtonVisibility = true;

                ActivationTime.Set(
                    BlackMarketItemHelper.GetUsualPeriodString(
                        TimeSpan.FromSeconds(BaseItem.VipActivatorData.DurationSeconds)));
            }
            else if (BaseItem.VipPointsData != null)
            {
                useButtonVisibility = true;
                PointsQuantity.Set(BaseItem.VipPointsData.Points);
                // The icon index is an offset from the item id, for example id 603 gives 3.
                VipIconIndex.Set(BaseItem.Id - 600);

            } else if (BaseItem.UpdateSectorData != null)
            {
                VipIconIndex.Set(BaseItem.Id - 900);
            }
            else if (BaseItem.DiscardSkillsData != null)
            {
                VipIconIndex.Set(1);
            }
            else if (BaseItem.ConstructionWorkersData != null)
            {
                // The use button appears only if at least one worker item is owned and a worker
                // slot is free. Example: MaxCount 3, AvailableCount 2, Count 1 gives true.
                useButtonVisibility = this.Count > 0 && user.Workers.MaxCount > user.Workers.AvailableCount;

                VipIconIndex.Set(4);
                // The description is shown only for items the player does not own yet.
                ShowDescription.Set(!IsOwnItem);
                Description.SetLocalizedValue("items-constructionWorker-description");

                // Activation duration
                ActivationTime.Set(
                    BlackMarketItemHelper.GetUsualPeriodString(
                        TimeSpan.FromSeconds(BaseItem.ConstructionWorkersData.Duration.TotalSeconds)));
            }

            this.StorageUseButtonVisibility.Set(useButtonVisibility);
        }
        
        protected override void Refresh(UserReadContext user)
        {
            // The amount is set before SetParameters, because the worker branch reads Count for
            // button visibility.
            SetAmount(Count);
            SetParameters(user);
            
            if (BaseItem.ConstructionWorkersData != null)
            {
                this.StorageUseButtonVisibility.Set(this.Count > 0 && user.Workers.MaxCount > user.Workers.AvailableCount);
            }
        }
        
        /// <summary>
        /// Maps an activator's duration in seconds to an icon slot. For example, 604800 (7 days)
        /// gives 4, and any unlisted duration falls back to 0.
        /// </summary>
        protected int GetActivatorIconIndex()
        {
            switch (Convert.ToInt32(BaseItem.VipActivatorData.DurationSeconds))
            {
                case 1800:
                    return 0;
                case 3600: //1hour
                    return 1;
                case 86400: //1 day
                    return 2;
                case 172800: //2 days
                    return 3;
                case 604800:
                    return 4;
                case 2592000:
                    return 5;
                default:
                    return 0;
            }
        }

        protected override void BuyItem()
        {
            bool vipStatusActive;
            // The user read context is disposed before any dialog opens; only the active-state
            // flag is kept.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                vipStatusActive = user.Vip.ActiveState != null;
            }
            // Buying an activator while VIP status is active shows a non-cancelable message, and
            // nothing is bought.
            if (IsActivator && vipStatusActive)
            {
                var caption = Localizer.Instance.Localize("forms-blackMarket-buyVipActivator-message-activationInProgress");
                AppViewModel.Dialogs.OpenMessageBox(caption, DialogResult.Ok, isCancelable: false);
                return;
            }
            
            OpenBuyingConfirmationPopup(ExcecuteBuyCommand);
        }
        
        private void ExcecuteBuyCommand()
        {
            // Buys a single unit. IsActivator is passed along, matching the "buy and use" label
            // set for activators.
            BuyBlackMarketItemCmd cmd = new BuyBlackMarketItemCmd(BaseItem.Id, IsActivator, 1);
            cmd
                .IfStarting(c =>
                {
                    // For activators, the item is marked dirty when the command starts, before its
                    // result is known.
                    if (IsActivator)
                    {
                        MarkAsDirty();
                    }
                })
                .Execute();
        }
        
        protected override void UseItem()
        {
            // Activates by ItemId and marks the item dirty only when the command reports Ok.
            ActivateBlackMarketItemCmd cmd = new ActivateBlackMarketItemCmd(ItemId);
            cmd
                .IfOk(c =>
                {
                    MarkAsDirty();
                })
                .Execute();
        }
    }
    
    static class VipItemsHelper
    {
        /// <summary>
        /// With a bought activator the player is sent to My Items, VIP category; otherwise to the
        /// Black Market on the same category.
        /// </summary>
        public static void OpenBlackMarket(bool vipExist)
        {
            //if vip activator exist - exit to my items
            if (vipExist)
            {
                AppViewModel.Forms.Open(FormType.MyItemsForm,
                    new MyItemsBaseContext.State(Categories.VipItems));
                return;
            }

            //if vip activator not exist - exit to black market
            AppViewModel.Forms.Open(FormType.BlackMarketForm,
                new BlackMarketBaseContext.State(Categories.VipItems));
        }

        /// <summary>
        /// When status is active, a message box explains it. The My Items button label is added
        /// only if a bought activator exists (otherwise an empty label), and only then does Ok open
        /// My Items. When status is inactive, the call routes through OpenBlackMarket instead.
        /// </summary>
        public static void ActivateStatusHandler(bool vipStatusActive)
        {
            bool vipActivatorBonusExist;
            using (var user = AppModel.ReadUser())
            {
                // Reads whether a bought activator exists; the read context is disposed before any
                // form or dialog opens.
                vipActivatorBonusExist = user.BlackMarket.BoughtVipActivatorExist();
            }
      
            if (vipStatusActive)
            {
                var buttonLabel = !vipActivatorBonusExist
                    ? string.Empty
                    : Localizer.Instance.Localize("forms-vipStatus-statusActiveExplanationAlertText-MyItemsButtonLabel");

                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("forms-vipStatus-statusActiveExplanationAlertText"),
                    DialogResult.Ok, true,
                    r =>
                    {
                        if (r != DialogResult.Ok)
                            return;
                        if (vipActivatorBonusExist)
                        {
                            AppViewModel.Forms.Open(FormType.MyItemsForm,
                                new MyItemsBaseContext.State(Categories.VipItems));
                        }
                    },
                    null, buttonLabel
                );

            }
            else
            {
                OpenBlackMarket(vipActivatorBonusExist);
            }  
        }
        
    }
    
}

/*
 * Shows a black-market gem chest, gem removal or slot key item, and handles buying and opening it.
 * SetParameters works out the item kind from which data block of BaseItem is present. That kind
 * picks the description, name, icon, bonus flag and storage button visibility. UseItem reads the
 * user's sector for the gem lab, then either offers to build it or asks how many chests to open.
 * OpenChest sends the activation command and shows the opened-chest popup.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using JetBrains.Annotations;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.BlackMarket.GemChestRemoval
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class BlackMarketGemChestRemovalItemContext : BlackMarketItemBaseContext
    {
        #region Fields

        public readonly BoolProperty IsIncomeItem = new BoolProperty();
        public readonly BoolProperty IsGemChest = new BoolProperty();
        public readonly BoolProperty IsGemRemoval = new BoolProperty();
        public readonly BoolProperty IsSlotKey = new BoolProperty();
        public readonly BoolProperty GemChestBonus = new BoolProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly StringProperty BuyButtonText = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        #endregion
        #region Init

        protected virtual void SetParameters(UserReadContext user)
        {
            IsGemChest.Set(this.BaseItem.ChestData != null);
            IsGemRemoval.Set(this.BaseItem.GemRemovalData != null);
            IsSlotKey.Set(this.BaseItem.SlotActivatorData != null);
            // The checks run in the order chest, removal, slot key, so an item with several data
            // blocks gets the chest description. An item with none gets an empty one.
            if (IsGemChest)
                Description.Set(BaseItem.Name);
            else if (IsGemRemoval)
                Description.SetLocalizedValue("forms-blackMarketItem-gemChestRemoval-additioalInfo");
            else if(IsSlotKey)
                Description.SetLocalizedValue("forms-blackMarketItem-SlotKey-additioalInfo");
            else
                Description.Set(string.Empty);

            // Chests get a fixed localized name because their BaseItem.Name already went into
            // Description; the other kinds show BaseItem.Name.
            Name.Set(IsGemChest ? Localizer.Instance.Localize("forms-blackMarket-items-vipTab-gemChest") : this.BaseItem.Name);
            // Slot keys keep their previous icon index. Every other non-removal item, not only
            // chests, takes the chest icon index.
            if (!IsSlotKey)
                IconIndex.Set(!IsGemRemoval ? GemsHelper.GetChestIconIndex(this.BaseItem.Id) : GemsHelper.GetRemovalIconIndex(this.BaseItem.Id));
            // GemChestBonus is written only for chests and otherwise keeps its last value.
            if (IsGemChest)
                GemChestBonus.Set(GemsHelper.IsGemChestBonus(this.BaseItem.Id));
            StorageUseButtonVisibility.Set(IsGemChest);
            BuyButtonText.SetLocalizedValue("forms-blackMarket-items-buttonBuy");
        }

        protected override void Refresh(UserReadContext user)
        {
            SetAmount(Count);
            SetParameters(user);
        }
        #endregion

        #region Protected and Private methods

        protected override void BuyItem()
        {

            OpenBuyingConfirmationPopup(ExcecuteBuyCommand);           
        }
        
        private void ExcecuteBuyCommand()
        {
            var cmd = new BuyBlackMarketItemCmd(BaseItem.Id);
                                cmd.IfStarting(x => MarkAsDirty()).Execute();
        }

        protected override void UseItem()
        {
            SceneObjectType gemLabType;
            int? targetSlot;
            bool gemlabExist;
            // The building, object type and target slot are copied out inside the read scope, so
            // the dialog callbacks can use them after the user context is disposed.
            using (var user = AppModel.ReadUser())
            {
                var gemLab = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdGemsLab);
                gemlabExist = gemLab != null;
                gemLabType = StaticData.GetObjectType(BuildingTypeId.BuildingIdGemsLab);
                targetSlot = user.Sector.GetTargetSlot(BuildingTypeId.BuildingIdGemsLab);
            }

            // Without a gem lab, Yes in the dialog opens the building info form for the gem lab at
            // the target slot; Ok does nothing in the callback.
            if (!gemlabExist)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize(
                        "popups-gems-openGemsChestPopup-attentionArticle-buildingDoesNotExist"),
                    DialogResult.Ok | DialogResult.Yes,
                    true,
                    result =>
                    {
                        if (result == DialogResult.Yes)
                            AppViewModel.Forms.Open(FormType.BuildingInfoForm,
                                                    new BuildingInfoContext.State(gemLabType, targetSlot));
                    },
                    Localizer.Instance.Localize("forms-buildingInfo-construction-build"));
            }
            else
            {
                // A single chest gets a Yes/No question. With more than one, Yes opens all of them
                // and Ok opens one; for example, Count 3 with Yes calls OpenChest(3).
                if (Count == 1)
                {
                    AppViewModel.Dialogs.OpenMessageBox(
                        Localizer.Instance.Localize(
                            "popup-openChestPopup-conformationMessage"),
                        DialogResult.Yes | DialogResult.No,
                        true,
                        result =>
                        {
                            if (result == DialogResult.Yes)
                                OpenChest();
                        });
                }
                else
                {
                    AppViewModel.Dialogs.OpenMessageBox(
                        Localizer.Instance.Localize(
                            "popup-openChestPopup-conformationMessage-openMoreThenOneChest-Text"),
                        DialogResult.Ok | DialogResult.Yes,
                        true,
                        result =>
                        {
                            switch (result)
                            {
                                case DialogResult.Yes:
                                    OpenChest(Count);
                                    break;
                                case DialogResult.Ok:
                                    OpenChest();
                                    break;
                            }
                        },
                        Localizer.Instance.Localize("popup-openChestPopup-conformationMessage-openMoreThenOneChest-buttonOpenAll"),
                        Localizer.Instance.Localize("forms-gems-craftingGemsControl-popupButtonOpenChestName"));
                }
            }
        }

        private void OpenChest(int count = 1)
        {
            // Any count above 1 sends the open-all flag; a count of 1 opens a single chest.
            var openAll = count > 1;
            ActivateBlackMarketItemCmd cmd = new ActivateBlackMarketItemCmd(ItemId, openAll);
            cmd.IfOk(command =>
                {
                    ActivateBlackMarketItemCmd activateBlackMarketItemCmd = command as ActivateBlackMarketItemCmd;
                    // The cast checks the callback parameter's type; a different command type
                    // skips the popup.
                    if (activateBlackMarketItemCmd == null) return;
                    // The popup lists gems only for a single opened chest. For open-all it gets
                    // null gems and the chest count, for example 3.
                    AppViewModel.Popups.Open(PopupType.OpenGemChestPopup,
                        new OpenGemChestPopupContext.State
                        {
                            Gems = openAll ? null : activateBlackMarketItemCmd.Response.Value.ChestActivationResult.Gems,
                            ButtonGoToBlackMarket = true,
                            ChestsCount = count
                        });

                })
            .Execute();
        }

        #endregion
    }
}

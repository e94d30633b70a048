/*
 * Shows a sealed inventory item (a chest) and handles the actions on it. Set stores the item id
 * and the action callback, then asks for a refresh. Refresh reads the item, derives the matching
 * key type id, and fills the displayed properties, including which one of the open, buy-key or
 * move buttons to show. For items in temporary storage, RefreshOnNormalized counts down the
 * storage timer. The On* handlers run inventory commands or open dialogs and popups, then invoke
 * the callback passed to Set.
 */
using System;
using System.Linq;
using System.Text;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Inventory.Commands;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Nords.Popups;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Nords.Forms.UserInfo
{
    public class InventoryChestInfoContext : RefreshableContext
    {
        /// <summary>
        /// Inventory item id passed to Set; every lookup and command in this class uses it.
        /// </summary>
        private long _artifactId;
        /// <summary>
        /// Key type id computed in Refresh by GetKeyType; it is used to count owned keys and is
        /// passed to the key-buying popup.
        /// </summary>
        private int _keyId;
        /// <summary>
        /// Stays false until Set runs, so a Refresh before then changes nothing.
        /// </summary>
        private bool _inited;
        /// <summary>
        /// User-bound reference to the inventory item, set in Refresh and read back in
        /// RefreshOnNormalized.
        /// </summary>
        private UserRef<SceneObject> _item;
        private Action _onActionFinished;
        public readonly BoolProperty ShowOpenButton = new BoolProperty();
        public readonly BoolProperty ShowByButton = new BoolProperty();
        public readonly BoolProperty ShowMoveButton = new BoolProperty();
        public readonly IntProperty ChestRace = new IntProperty();
        public readonly IntProperty KeyRace = new IntProperty();
        public readonly IntProperty KeyRarity = new IntProperty();
        public readonly IntProperty RarityIndex = new IntProperty();
        public readonly IntProperty KeysQuantity = new IntProperty();
        public readonly StringProperty TemporaryTimer = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Rarity = new StringProperty();
        public readonly StringProperty ContainedItems = new StringProperty();

        public InventoryChestInfoContext()
        {
        }


        /// <summary>
        /// Only stores state and marks the context dirty; the item itself is read later, in
        /// Refresh.
        /// </summary>
        public void Set(long itemId, Action onActionFinished)
        {
            _artifactId = itemId;
            _inited = true;
            _onActionFinished = onActionFinished;
            MarkAsDirty();
        }

        protected override void Refresh(UserReadContext user)
        {
            // If Set has not been called, or either lookup below fails, this returns early and
            // every property keeps its previous value.
            if (!_inited)
                return;

            var item = user.Inventory.GetSealedDataById(_artifactId);
            var inventItem = user.Inventory.GetInventoryItem(_artifactId);

            if (item == null || inventItem == null)
                return;

            _item = UserRef.Make(user, inventItem);

            // This must run before KeysQuantity is computed, because that count compares against
            // _keyId.
            _keyId = GetKeyType(item);

            RarityIndex.Set((int)item.Rareness);
            KeyRarity.Set((int)item.Rareness);
            
            ChestRace.Set(item.AffectedTroopsGroups.Count);
            // KeyRace is the group count minus one; SetChestName reads it, so this line must come
            // before that call.
            KeyRace.Set(item.AffectedTroopsGroups.Count - 1);
            
            SetRarityTitle(item);
            SetChestName();

            // Counts bought black-market items whose type id equals the computed key id.
            KeysQuantity.Set(user.BlackMarket.BoughtItems.Count(i => (int)i.TypeId == _keyId));

            UserInventorySlot slot = user.Inventory.GetSlotByInventoryItemId(_artifactId);
            // The move button appears only when the item sits in a slot whose static kind is
            // TempStorage.
            ShowMoveButton.Set(StaticData.Current.InventoryData.GetSlot(slot.Id).Kind == InventorySlotKind.TempStorage);
            if (ShowMoveButton)
                Subscriber.EnableOnNormalized(user);
            
            // Exactly one button ends up visible: move if the item is in temp storage, otherwise
            // buy-key when no keys are owned, otherwise open.
            ShowByButton.Set(!(bool)ShowMoveButton && (int)KeysQuantity == 0);
            ShowOpenButton.Set(!ShowMoveButton && !ShowByButton);

            var sb = new StringBuilder();
            sb.AppendLine(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Effect"));

            // Builds a comma-separated list of group names, with no separator after the last one;
            // for example, Infantry followed by Artillery2 gives the localized "Infantry,
            // Artillery". A group id that matches no case adds no text but still gets a separator.
            for (var i = 0; i < item.AffectedTroopsGroups.Count; i++)
            {
                switch ((TroopsGroupId)item.AffectedTroopsGroups[i])
                {
                    case TroopsGroupId.Infantry:
                    case TroopsGroupId.Infantry2:
                        sb.Append(Localizer.Instance.Localize("forms-common-troopsGroupIdInfantry"));
                        break;

                    case TroopsGroupId.Armoured:
                    case TroopsGroupId.Armoured2:
                        sb.Append(Localizer.Instance.Localize("forms-common-troopsOrderIdArmoured"));
                        break;

                    case TroopsGroupId.Artillery:
                    case TroopsGroupId.Artillery2:
                        sb.Append(Localizer.Instance.Localize("forms-common-troopsOrderIdArtillery"));
                        break;

                    case TroopsGroupId.Aerospace:
                    case TroopsGroupId.Aerospace2:
                        sb.Append(Localizer.Instance.Localize("forms-common-troopsOrderIdAerospace"));
                        break;
                }

                if (i < item.AffectedTroopsGroups.Count - 1)
                    sb.Append(", ");
                else break;
            }

            ContainedItems.Set(sb.ToString());
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // With no item reference, the normalized updates are turned off and nothing else
            // happens.
            if (_item.IsNull)
            {
                Subscriber.DisableOnNormalized();
                return;
            }

            var item = _item.Get(user);

            if (ShowMoveButton)
            {
                TimeSpan storageTime = AppModel.Settings.Features.Inventory.StorageTime;
                // Remaining time is the issue time plus the configured storage time, minus the
                // normalized current time. Example: issued at 10:00 with 24h of storage, and it is
                // 09:00 the next day, so 1h remains.
                TimeSpan time = item.InventoryItemInfo.IssueTime.Add(storageTime) - user.Normalization.Time;
                // When the time has run out, the updates stop, and the timer keeps the last text
                // it was set to.
                if (time.TotalSeconds > 0)
                    TemporaryTimer.Set(FormatHelper.GetDateTimeString(time, DateFormatModes.ThreeValues));
                else
                    Subscriber.DisableOnNormalized();
            }
        }

        private void SetRarityTitle(SealedInventoryItemData data)
        {
            // Only these four rarenesses set a title; any other value leaves Rarity unchanged.
            switch (data.Rareness)
            {
                case InventoryItemRareness.Common:
                    Rarity.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Common"));
                    break;
                case InventoryItemRareness.Uncommon:
                    Rarity.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Uncommon"));
                    break;
                case InventoryItemRareness.Rare:
                    Rarity.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Rare"));
                    break;
                case InventoryItemRareness.Epic:
                    Rarity.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Epic"));
                    break;
            }
        }

        /// <summary>
        /// Maps a group count of 1 to 4 and a rareness of Uncommon, Rare or Epic to an id in a
        /// block of three per count. Example: two groups and Rare give 2504.
        /// </summary>
        private int GetKeyType(SealedInventoryItemData data)
        {
            switch (data.AffectedTroopsGroups.Count)
            {
                case 1:
                    switch (data.Rareness)
                    {
                        case InventoryItemRareness.Uncommon:
                            return 2500;
                        case InventoryItemRareness.Rare:
                            return 2501;
                        case InventoryItemRareness.Epic:
                            return 2502;
                    }
                    break;
                case 2:
                    switch (data.Rareness)
                    {
                        case InventoryItemRareness.Uncommon:
                            return 2503;
                        case InventoryItemRareness.Rare:
                            return 2504;
                        case InventoryItemRareness.Epic:
                            return 2505;
                    }
                    break;
                case 3:
                    switch (data.Rareness)
                    {
                        case InventoryItemRareness.Uncommon:
                            return 2506;
                        case InventoryItemRareness.Rare:
                            return 2507;
                        case InventoryItemRareness.Epic:
                            return 2508;
                    }
                    break;
                case 4:
                    switch (data.Rareness)
                    {
                        case InventoryItemRareness.Uncommon:
                            return 2509;
                        case InventoryItemRareness.Rare:
                            return 2510;
                        case InventoryItemRareness.Epic:
                            return 2511;
                    }
                    break;
            }

            // This is reached for Common rareness or for a group count outside 1 to 4; it yields
            // 2500 plus count minus one. For example, three groups with Common give 2502.
            return 2500 + data.AffectedTroopsGroups.Count - 1;
        }

        private void SetChestName()
        {
            // KeyRace values 0 to 3 (one to four groups) pick a name; any other value leaves Name
            // unchanged.
            switch (KeyRace.Value)
            {
                case 0:
                    Name.Set(Localizer.Instance.Localize("forms-formHero_inventoryItemSealed_typeNords"));
                    break;
                case 1:
                    Name.Set(Localizer.Instance.Localize("forms-formHero_inventoryItemSealed_typeOrks"));
                    break;
                case 2:
                    Name.Set(Localizer.Instance.Localize("forms-formHero_inventoryItemSealed_typeElves"));
                    break;
                case 3:
                    Name.Set(Localizer.Instance.Localize("forms-formHero_inventoryItemSealed_typeDragons"));
                    break;
            }
        }

        /// <summary>
        /// The callback from Set is optional; a null callback is skipped.
        /// </summary>
        private void OnActionFinished()
        {
            if (_onActionFinished != null)
                _onActionFinished();
        }

        public void OnMoveToStore()
        {
            int? id;
            // The read context is disposed before the command runs, so the slot id is only a
            // snapshot.
            using (UserReadContext user = AppModel.ReadUser())
                id = user.Inventory.GetFreeStorageSlotId();

            // When no free storage slot exists, an alert is shown and nothing is moved.
            if (id == null)
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_alertRemoveItem"), DialogResult.Ok);
            else
            {
                var cmd = new MoveInventoryItemToStorageSlotCmd(_artifactId, id.Value);
                cmd.Execute();
            }

            // The callback runs in both branches, whether or not a move was issued.
            OnActionFinished();
        }

        public void OnBuyKey()
        {
            // The popup gets the key type id derived in the last Refresh, so it reflects the
            // current item only if Refresh has run.
            AppViewModel.Popups.Open(PopupType.InventoryKeyBuyingPopup, new InventoryKeyBuyingPopupContext.State {TypeId = _keyId});
            OnActionFinished();
        }

        public void OnOpen()
        {
            var cmd = new UnsealInventoryItemCmd(_artifactId);
            // User input is blocked while the unseal command runs and unblocked when it finishes.
            cmd.IfStarting(_ => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked));
            cmd.IfFinished(_ => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked));
            cmd.Execute();
            // The callback runs right after Execute returns; it is not tied to the IfFinished
            // handler.
            OnActionFinished();
        }

        public void OnDestroy()
        {
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_descriptionAlert"),
                DialogResult.Yes | DialogResult.No,
                true,
                result =>
                {
                    // Only a Yes answer removes the item, using the same blocking waiting view as
                    // OnOpen.
                    if (result == DialogResult.Yes)
                    {
                        var cmd = new RemoveInventoryItemCmd(_artifactId);
                        cmd.IfStarting(_ => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked));
                        cmd.IfFinished(_ => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked));
                        cmd.Execute();
                    }
                });
            // The callback runs as soon as the dialog is opened, before the user answers it.
            OnActionFinished();
        }
    }
}

/*
 * Builds the view-model contexts for a user's inventory screen: one row per item bonus, attack and
 * defence totals per troop group, key counts per chest type, and inventory slots with their
 * countdowns. Each context is filled through a Set method that reads the user's game data or the
 * static data. The refreshable contexts compute their values again in Refresh, and
 * InventorySlotItem also updates on each normalization tick while it has a running countdown.
 * MainStoreContext builds one InventorySlotItem.State per storage slot and passes them to
 * CollectionUtils.Set2 with Slots. A slot's click goes through OnSelect to the callback taken from
 * its state.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Inventory;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.UserInfo;
using Assets.ViewModel.Base.Statistics.CounterCommon;

namespace Assets.ViewModel.Nords.Forms.UserInfo
{
    /// <summary>
    /// Turns one Params into display texts: the current and new bonus percentages, the attack or
    /// defence flag, and a localized troop-group title.
    /// </summary>
    public class InventoryItemBonusListItem : SimpleContext, ISettableContext<InventoryItemBonusListItem.Params>
    {
        public class Params
        {
            public double NewValue;
            public double BonusValue;
            public TroopsGroupId Group;
            public bool IsAttacking;
            public string IncreasedValue;
            public double PreviousValue;
            public int ExpireIn;
            public bool IsOddItemsCount;

            /// <summary>
            /// Lets callers fill the public fields directly instead of going through Bonus.
            /// </summary>
            public Params()
            {
            }

            /// <summary>
            /// The row of the index-th bonus of the inventory item type typeId.
            /// </summary>
            public Params(int typeId, int index)
            {
                // Looks up the static type by typeId, takes the bonus at index, and passes it to
                // the Bonus setter, which copies it into the fields.
                Bonus = StaticData.GetObjectType(typeId).InventoryItemInfo.GetBonusInfo(index);
            }

            /// <summary>
            /// The bonus the row shows: its troop group, attack or defence, and its value at the
            /// first level and at the last.
            /// </summary>
            public InventoryItemPowerInfo Bonus
            {
                // The setter is write-only and keeps no reference to the info object. The result
                // of GetMaxLevelValue is used as an index into Values, so it has to stay within
                // the bounds of Values.
                set
                {
                    Group = value.Group;
                    IsAttacking = value.IsAttacking;
                    BonusValue = value.Values[0];
                    NewValue = value.Values[value.GetMaxLevelValue()];
                }
            }
        }

        public readonly StringProperty NewValue = new StringProperty();
        public readonly StringProperty Value = new StringProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly BoolProperty EffectType = new BoolProperty();

        public void Set(Params value)
        {
            EffectType.Set(value.IsAttacking);
            // The int cast truncates the value, so a BonusValue of 12.7 is shown as "+12%".
            Value.Set("+" + ((int)value.BonusValue) + "%");
            NewValue.Set("+" + ((int)value.NewValue) + "%");
            // Each base group shares a title with its "2" variant. Any other group leaves Title at
            // its previous text.
            switch (value.Group)
            {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    Title.Set(Localizer.Instance.Localize("forms-common-troopsGroupIdInfantry"));
                    break;
                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    Title.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdArmoured"));
                    break;
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    Title.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdArtillery"));
                    break;
                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    Title.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdAerospace"));
                    break;
            }
        }
    }

    /// <summary>
    /// Shows the summed attack and defence bonus for each of the Infantry, Armoured, Artillery and
    /// Aerospace troop groups in the shown user's inventory.
    /// </summary>
    public class InventoryItemsBonusesContext : RefreshableContext
    {
        public readonly IntProperty CharacterType = new IntProperty();
        public readonly StringProperty NordsAttack = new StringProperty();
        public readonly StringProperty OrcsAttack = new StringProperty();
        public readonly StringProperty ElvesAttack = new StringProperty();
        public readonly StringProperty DragonsAttack = new StringProperty();
        public readonly StringProperty NordsDefense = new StringProperty();
        public readonly StringProperty OrcsDefense = new StringProperty();
        public readonly StringProperty ElvesDefense = new StringProperty();
        public readonly StringProperty DragonsDefense = new StringProperty();

        /// <summary>
        /// Set by Set. When it is false, Subscribe and Refresh do nothing, so another user's
        /// figures stay as first computed.
        /// </summary>
        private bool _isCurrentUser;

        /// <summary>
        /// A null gameData leaves every property and _isCurrentUser unchanged. _isCurrentUser has
        /// to be assigned before SetInfo, because SetInfo passes it to every bonus lookup.
        /// </summary>
        public void Set(UserGameData gameData, long userId)
        {
            if (gameData == null)
                return;

            _isCurrentUser = userId == AppModel.UserId;
            SetInfo(gameData);
        }

        protected override void Subscribe(UserReadContext user)
        {
            if (!_isCurrentUser)
                return;

            // Ties refreshing to the current user's inventory-change event.
            Subscriber.Enable(user.Inventory.OnInventoryChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            if (!_isCurrentUser)
                return;

            SetInfo(user.RawGameData);
        }

        private void SetInfo(UserGameData gameData)
        {
            if (gameData == null)
                return;

            // Character type ids are shifted down by one, so type 1 becomes 0. A value of -1 means
            // the user has no character data.
            if (gameData.CharacterData != null)
                CharacterType.Set(gameData.CharacterData.TypeId - 1);
            else
                CharacterType.Set(-1);

            UserInventoryData gameInvData = gameData.InventoryData;
            // The bonus for each group is looked up twice, once here for attack and once below for
            // defence.
            NordsAttack.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Infantry, gameInvData, _isCurrentUser).AttackBonus);
            OrcsAttack.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Armoured, gameInvData, _isCurrentUser).AttackBonus);
            ElvesAttack.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Artillery, gameInvData, _isCurrentUser).AttackBonus);
            DragonsAttack.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Aerospace, gameInvData, _isCurrentUser).AttackBonus);
            NordsDefense.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Infantry, gameInvData, _isCurrentUser).DefenseBonus);
            OrcsDefense.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Armoured, gameInvData, _isCurrentUser).DefenseBonus);
            ElvesDefense.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Artillery, gameInvData, _isCurrentUser).DefenseBonus);
            DragonsDefense.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Aerospace, gameInvData, _isCurrentUser).DefenseBonus);
        }
    }

    /// <summary>
    /// Lists four chest types, with indices 0 to 3, each holding the keys that belong to it.
    /// </summary>
    public class InventoryKeysContext : RefreshableContext
    {
        public readonly Collection<InventoryChestItemContext> Chests = new Collection<InventoryChestItemContext>();

        protected override void Refresh(UserReadContext user)
        {
            // Each index reaches InventoryChestItemContext.Set as its type.
            CollectionUtils.Set2(Chests, user, Items());
        }

        /// <summary>
        /// Marks the context dirty so that Refresh runs again.
        /// </summary>
        public void RefreshContext()
        {
            MarkAsDirty();
        }

        private static System.Collections.Generic.IEnumerable<int> Items()
        {
            for (int i = 0; i < 4; i++)
                yield return i;
        }
    }

    public class InventoryChestItemContext : SimpleContext, ISettableContext2<int>
    {
        public readonly Collection<InventoryKeyItemContext> Keys = new Collection<InventoryKeyItemContext>();
        public readonly StringProperty ChestType = new StringProperty();

        public void Set(UserReadContext user, int type)
        {
            // Displays type + 1, so indices 0 to 3 appear as 1 to 4.
            ChestType.Set(type + 1);

            long itemTechId = -1;
            // Each chest type maps to a fixed required-technology id. Any other type keeps -1.
            switch (type)
            {
                case 0:
                    itemTechId = 1058;
                    break;
                case 1:
                    itemTechId = 1062;
                    break;
                case 2:
                    itemTechId = 1065;
                    break;
                case 3:
                    itemTechId = 1070;
                    break;
            }
            // SetKeys is an iterator, so its lookups run only when Keys enumerates the sequence.
            Keys.Set(SetKeys(user, itemTechId, type));
        }

        private System.Collections.Generic.IEnumerable<InventoryKeyItemContext> SetKeys(UserReadContext user, long techId, int type)
        {
            // Keeps black-market entries that are not chests, have a known rareness and require
            // techId.
            System.Collections.Generic.IEnumerable<BlackMarketItem> items = user.Shop.Shop.GetGeneralBlackMarket().Where(i => !i.IsInventoryChestItem && i.InventoryKeyData.Rareness != ItemRareness.Unknown && i.InventoryKeyData.RequiredTechnology == techId);
            System.Collections.Generic.IEnumerable<UserBlackMarketItem> userBlackMarket = user.Shop.GetBlackMarket();
            foreach (BlackMarketItem item in items)
            {
                if (item.InventoryKeyData == null)
                    continue;

                int ratity = (int)item.InventoryKeyData.Rareness;
                UserGameData gameData = user.RawGameData;
                // The count is the number held in chest data (0 when ChestsData is null) plus the
                // Count of each user black-market entry with a matching TypeId. For example, 2 in
                // chest data plus entries of 1 and 3 gives 6.
                int itemCount = gameData.ChestsData == null ? 0 : InventoryWrapper.GetInventoryItemCount(item.ItemTypeId, gameData.ChestsData);
                foreach (UserBlackMarketItem uItem in userBlackMarket.Where(i => (int)i.TypeId == item.TypeId))
                    itemCount += uItem.Count;

                InventoryKeyItemContext keyItem = new InventoryKeyItemContext();
                // Builds a new context per key, using the chest type as the key's race.
                keyItem.Set(ratity, itemCount, type);
                yield return keyItem;
            }
        }
    }

    /// <summary>
    /// Holds one key's rareness, race index and count for display.
    /// </summary>
    public class InventoryKeyItemContext : SimpleContext
    {
        public readonly IntProperty KeyRace = new IntProperty();
        public readonly IntProperty KeyRarity = new IntProperty();
        public readonly StringProperty Quantity = new StringProperty();

        public void Set(int ratity, int quantity, int type)
        {
            KeyRarity.Set(ratity);
            KeyRace.Set(type);
            Quantity.Set(quantity);
        }
    }

    /// <summary>
    /// One inventory slot cell: its lock state, contents, level, rareness, and a countdown for
    /// temporary storage or construction.
    /// </summary>
    public class InventorySlotItem : RefreshableContext, ISettableContext2<InventorySlotItem.State>
    {
        /// <summary>
        /// Input for Set. A null GameData makes Set return without changing anything.
        /// </summary>
        public class State
        {
            public bool IsTemporary;
            public InventorySlotInfo SlotInfo;
            public Action<InventorySlotItem> OnClick;
            public Action OnExpired;
            public InventorySlotKind SlotKind;
            public UserGameData GameData;
            public bool IsClickable;
        }

        public readonly BoolProperty Locked = new BoolProperty();
        public readonly BoolProperty Selected = new BoolProperty();
        public readonly BoolProperty ContainsItem = new BoolProperty();
        public readonly BoolProperty ContainsChest = new BoolProperty();
        public readonly BoolProperty InProgress = new BoolProperty();
        public readonly BoolProperty IsDestruction = new BoolProperty();
        public readonly BoolProperty IsTemporary = new BoolProperty();
        public readonly BoolProperty UseHasLowLevel = new BoolProperty();
        public readonly BoolProperty CanBeSelected = new BoolProperty();
        public readonly BoolProperty IsClickable = new BoolProperty();
        public readonly IntProperty SlotType = new IntProperty();
        public readonly IntProperty FreeBoost = new IntProperty();
        public readonly IntProperty Rareness = new IntProperty();
        public readonly IntProperty ChestRace = new IntProperty();
        public readonly IntProperty InventoryItem = new IntProperty();
        public readonly StringProperty CurrentLevel = new StringProperty();
        public readonly StringProperty Timer = new StringProperty();

        /// <summary>
        /// Assigned by SetItem only when the slot holds an object.
        /// </summary>
        public long InventoryItemId
        {
            get;
            private set;
        }

        public int SlotId
        {
            get;
            private set;
        }

        private Action<InventorySlotItem> _onSelected;
        private Action _onExpired;
        /// <summary>
        /// Reference to the slot's scene object, resolved again through the user on each refresh.
        /// It is null when the slot was empty at the last SetItem.
        /// </summary>
        private UserRef<Assets.Model.Base.Gameplay.Common.SceneObjects.SceneObject> _item;

        public void Deselect()
        {
            Selected.Set(false);
        }

        /// <summary>
        /// Active slots get a SlotType equal to their first allowed item group plus one (group 2
        /// gives 3), or 0 when no groups are allowed. Storage kinds instead read whether the slot
        /// is locked, which is false when no user slot is found.
        /// </summary>
        public void Set(UserReadContext user, State state)
        {
            if (state.GameData == null)
                return;

            switch (state.SlotKind)
            {
                case InventorySlotKind.Active:
                    int type = state.SlotInfo.InventoryItemGroups.Count == 0 ? 0 : state.SlotInfo.InventoryItemGroups[0] + 1;
                    SlotType.Set(type);
                    break;
                case InventorySlotKind.Storage:
                case InventorySlotKind.TempStorage:
                    UserInventorySlot currentSlot = InventoryWrapperReadOnly.GetSlot(state.SlotInfo.Id, state.GameData.InventoryData);
                    Locked.Set(currentSlot != null && currentSlot.Locked);
                    break;
            }

            // The id, flags and callbacks are stored before SetItem fills in the content
            // properties.
            SlotId = state.SlotInfo.Id;
            IsTemporary.Set(state.IsTemporary);
            _onSelected = state.OnClick;
            _onExpired = state.OnExpired;
            IsClickable.Set(state.IsClickable);

            SetItem(user, state.GameData, state.SlotInfo.Id);
        }

        /// <summary>
        /// Turns on per-tick updates only while something is counting down: an item in progress, or
        /// a temporary slot holding a chest or an item. The timer is then computed once straight
        /// away.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            if (InProgress || (IsTemporary && (ContainsChest || ContainsItem)))
                Subscriber.EnableOnNormalized(user);

            SetTimer(user, _item.Get(user));
        }

        /// <summary>
        /// Runs on each normalization tick. It stops the ticks once the slot is empty, and the
        /// SetTimer call then clears the timer.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (_item.IsNull)
                Subscriber.DisableOnNormalized();

            SetTimer(user, _item.Get(user));
        }

        /// <summary>
        /// Timer is cleared first, so every path that does not set a countdown leaves it empty.
        /// </summary>
        private void SetTimer(UserReadContext user, Assets.Model.Base.Gameplay.Common.SceneObjects.SceneObject so)
        {
            Timer.Set(string.Empty);
            if (so == null)
            {
                InProgress.Set(false);
                return;
            }

            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            if (IsTemporary)
            {
                TimeSpan storageTime = AppModel.Settings.Features.Inventory.StorageTime;
                // The remaining time is the issue time plus the storage time minus the normalized
                // now. An item issued at 10:00 with 2 hours of storage has 30 minutes left at
                // 11:30.
                TimeSpan timerValue = so.InventoryItemInfo.IssueTime.Add(storageTime) - user.Normalization.Time;
                if (timerValue.TotalSeconds <= 0)
                {
                    // When time runs out, the ticks stop and the expiry callback runs if one was
                    // given.
                    Subscriber.DisableOnNormalized();
                    if (_onExpired != null)
                        _onExpired();
                }
                else
                {
                    Timer.Set(FormatHelper.GetDateTimeString(timerValue));
                }
            }
            else if (so.ConstructionInfo.ConstructionFinishTime != null)
            {
                TimeSpan? timerValue = so.ConstructionInfo.ConstructionFinishTime == null ? default(TimeSpan?) : so.ConstructionInfo.ConstructionFinishTime.Value - user.Normalization.Time;
                if (timerValue.Value.TotalSeconds <= 0)
                {
                    Subscriber.DisableOnNormalized();
                }
                else
                {
                    Timer.Set(FormatHelper.GetDateTimeString(timerValue.Value));
                    // FreeBoost is 1 when at most 300 seconds remain, so 250 s left gives 1 and
                    // 400 s gives 0.
                    FreeBoost.Set(timerValue.Value.TotalSeconds - 300d < double.Epsilon ? 1 : 0);
                }
            }
            else
            {
                // The object is neither temporary nor under construction, so there is nothing to
                // count down.
                Subscriber.DisableOnNormalized();
            }
        }

        /// <summary>
        /// A sealed object counts as a chest and an unsealed one as an item.
        /// </summary>
        protected void SetItem(UserReadContext user, UserGameData gameData, int slotId)
        {
            UserInventoryData invData = gameData.InventoryData;
            Assets.Model.Base.Gameplay.Common.SceneObjects.SceneObject inventoryItem = user.Inventory.GetInventoryItemBySlotId(slotId, invData);
            ContainsChest.Set(inventoryItem != null && inventoryItem.InventoryItemInfo.Sealed);
            ContainsItem.Set(inventoryItem != null && !inventoryItem.InventoryItemInfo.Sealed);

            // Flags an unsealed item whose minimum user level is above the account level. For
            // example, account level 5 with MinUserLevel 8 gives true.
            UseHasLowLevel.Set(gameData.Account.Level < (inventoryItem == null ? 0 : inventoryItem.InventoryItemInfo.MinUserLevel) && !ContainsChest);
            // Stored even when the object is null, so that refreshes can tell the slot is empty.
            _item = UserRef.Make(user, inventoryItem);

            if (inventoryItem == null)
                return;

            if (!inventoryItem.InventoryItemInfo.Sealed)
            {
                // Level 0 is shown as empty text.
                CurrentLevel.Set(inventoryItem.Level == 0 ? string.Empty : inventoryItem.Level.ToString());
                SetItemProgress(inventoryItem);
                InventoryItem.Set(inventoryItem.TypeId);
                Rareness.Set((int)inventoryItem.Type.InventoryItemInfo.Rareness);
            }
            else
            {
                // A chest takes its rareness from its sealed data, and ChestRace is the number of
                // troop groups the chest affects.
                SealedInventoryItemData itemData = user.Inventory.GetSealedDataById(inventoryItem.Id, invData);
                Rareness.Set((int)itemData.Rareness);
                ChestRace.Set(itemData.AffectedTroopsGroups.Count);
            }

            // Read after SetItemProgress has run, so an item that is in progress cannot be
            // selected.
            CanBeSelected.Set(ContainsItem && !InProgress && !ContainsChest);
            InventoryItemId = inventoryItem.Id;
        }

        protected void SetItemProgress(Assets.Model.Base.Gameplay.Common.SceneObjects.SceneObject item)
        {
            // An item in progress marks the context dirty, so Refresh runs and starts the per-tick
            // updates.
            InProgress.Set(item.InProgress);
            if (InProgress)
                MarkAsDirty();

            IsDestruction.Set(InProgress && item.ConstructionInfo.IsDestruction);
        }

        /// <summary>
        /// The callback runs before Selected changes. An empty locked slot opens the unlock popup
        /// instead of being selected. An empty unlocked slot only triggers the callback.
        /// </summary>
        public void OnSelect()
        {
            if (_onSelected != null)
                _onSelected(this);

            if (ContainsChest || ContainsItem)
                Selected.Set(true);
            else if (Locked)
                AppViewModel.Popups.Open(PopupType.InventorySlotsUnlockPopup);
        }

        /// <summary>
        /// A boost is handled exactly like a selection.
        /// </summary>
        public void OnBoost()
        {
            OnSelect();
        }
    }

    /// <summary>
    /// The grid of storage slots. Each slot's click goes to the callback given to Set.
    /// </summary>
    public class MainStoreContext : SimpleContext
    {
        public readonly Collection<InventorySlotItem> Slots = new Collection<InventorySlotItem>();

        private Action<InventorySlotItem> _onSelected;

        /// <summary>
        /// The callback is stored before GetSlots runs, because the lazily built states read
        /// _onSelected.
        /// </summary>
        public void Set(UserReadContext user, Action<InventorySlotItem> onSelected)
        {
            _onSelected = onSelected;
            CollectionUtils.Set2(Slots, user, GetSlots(user));
        }

        System.Collections.Generic.IEnumerable<InventorySlotItem.State> GetSlots(UserReadContext user)
        {
            // Takes only the Storage-kind slots from the static data, in their stored order.
            foreach (InventorySlotInfo slot in Assets.Model.Base.Gameplay.Static.StaticData.Current.InventoryData.InventorySlots.Where(s => s.Kind == InventorySlotKind.Storage))
            {
                yield return new InventorySlotItem.State
                {
                    SlotInfo = slot,
                    OnClick = _onSelected,
                    SlotKind = InventorySlotKind.Storage,
                    GameData = user.RawGameData,
                    IsClickable = true,
                };
            }
        }

        /// <summary>
        /// Deselects every slot that matches the predicate, for example all slots except the one
        /// just clicked.
        /// </summary>
        public void DeselectByCondition(Func<InventorySlotItem, bool> predicate)
        {
            foreach (InventorySlotItem i in Slots.Where(predicate))
                i.Deselect();
        }
    }
}

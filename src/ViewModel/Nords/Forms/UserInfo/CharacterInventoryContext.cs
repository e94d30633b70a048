/*
 * Drives a character's inventory screen, either for the local player's own inventory or,
 * read-only, for another player's. Set records whose inventory is shown and picks the starting
 * tab, and the base class then calls Subscribe and Refresh. Refresh fills level, name, equipped
 * slots, bonuses and alliance emblem, plus stores, dust and keys for the local player. Another
 * player's data is fetched with a server command instead of read locally. Clicking a slot
 * deselects the others and opens item or chest info, and closing that info or switching tabs
 * clears the selection.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Inventory.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.Embassy.Emblem;

namespace Assets.ViewModel.Nords.Forms.UserInfo
{
    public class CharacterInventoryContext : RefreshableContext
    {
        #region Constants

        /// <summary>
        /// The order must match the contexts passed to TabsContext in the constructor, because Set
        /// casts a Tab value straight to Tabs.Index.
        /// </summary>
        private enum Tab
        {
            Bonuses,
            MainStore,
            TemporaryStore
        }

        /// <summary>
        /// Character type shown when the game data carries no character data.
        /// </summary>
        private const int DefaultCharacterTypeId = 1;

        #endregion

        #region Contextes

        public readonly TabsContext Tabs;

        #endregion

        #region Structure

        /// <summary>
        /// Equipped active slots, split between the two columns by SetSlots.
        /// </summary>
        public readonly Collection<InventorySlotItem> LeftSlots = new Collection<InventorySlotItem>();
        public readonly Collection<InventorySlotItem> RightSlots = new Collection<InventorySlotItem>();

        public readonly InventoryItemsBonusesContext InventoryBonuses = new InventoryItemsBonusesContext();
        public readonly MainStoreContext MainStore = new MainStoreContext();
        public readonly TemporaryStoreContext TemporaryStore = new TemporaryStoreContext();
        public readonly InventoryKeysContext KeysContext = new InventoryKeysContext();

        public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();

        public readonly InventoryItemInfoContext ItemInfoContext = new InventoryItemInfoContext();
        public readonly InventoryChestInfoContext ChestInfoContext = new InventoryChestInfoContext();

        public readonly BoolProperty ShowKeys = new BoolProperty();
        public readonly BoolProperty ShowItemInfo = new BoolProperty();
        public readonly BoolProperty ShowChestInfo = new BoolProperty();
            
        public readonly BoolProperty HasItemsToUse = new BoolProperty(true);
        public readonly BoolProperty HasItemsToPowder = new BoolProperty(true);
        public readonly BoolProperty CanBuyArtefacts = new BoolProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();
        public readonly BoolProperty HasAnAlliance = new BoolProperty();

        public readonly IntProperty CharacterId = new IntProperty();
        public readonly IntProperty TemporaryItemQuantity = new IntProperty();
        public readonly IntProperty StoreItemQuantity = new IntProperty();
        /// <summary>
        /// Set to 0 when the local player's own inventory is shown and 1 for anyone else.
        /// </summary>
        public readonly IntProperty CharacterOwnerId = new IntProperty();

        public readonly StringProperty Level = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty DustQuantity = new StringProperty();
        public readonly StringProperty KeysQuantity = new StringProperty();

        #endregion

        #region Construction

        public CharacterInventoryContext()
        {
            Tabs = new TabsContext(InventoryBonuses, MainStore, TemporaryStore);
            // Switching tabs runs OnCloseInfoView, so the selection and any open item or chest
            // panel are cleared.
            Tabs.OnTabIndexChange += OnCloseInfoView;
        }

        #endregion

        #region State

        /// <summary>
        /// Null until Set is called; Refresh for another player returns early while it is null.
        /// </summary>
        private long? _userId;
        private bool _isCurrentUser;

        public void Set(UserReadContext user, long userId)
        {
            _userId = userId;
            
            _isCurrentUser = _userId.Value == AppModel.UserId;

            CharacterOwnerId.Set(_isCurrentUser ? 0 : 1);

            // The local player opens on the temporary store if it holds at least one item,
            // otherwise on the main store; another player always opens on bonuses.
            var tab = _isCurrentUser
                          ? (user.Inventory.GetTemporaryItemQuantity() > 0 ? Tab.TemporaryStore : Tab.MainStore)
                          : Tab.Bonuses;

            Tabs.Index = (int)tab;
        }

        #endregion

        #region Refreshing

        protected override void Subscribe(UserReadContext user)
        {
            // Only the local player's inventory and black market raise change events here, so
            // nothing is subscribed when viewing someone else.
            if (!_isCurrentUser)
            {
                return;
            }
            
            Subscriber.Enable(user.Inventory.OnInventoryChanged);
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            if (_isCurrentUser)
            {
                // The shared part with the local game data is filled first, then store and key
                // state.
                SetGeneralInfo(user, user.RawGameData, AppModel.UserId);
                
                SetCurrentUserInfo(user);
            }
            else
            {
                // A fetch already in flight is not restarted, so repeated refreshes during loading
                // send no duplicate requests.
                if (IsLoading || !_userId.HasValue)
                {
                    return;
                }
                
                new GetUserGameDataCmd(_userId.Value)
                    .IfStarting(cmd => IsLoading.Set(true))
                    .IfFinished(cmd => IsLoading.Set(false))
                    .IfOk(cmd =>
                        {
                            var dto = ((GetUserGameDataCmd) cmd).Response.Dto;
                            // The callback opens its own user context instead of reusing the one
                            // passed to Refresh, and disposes it when the block ends.
                            using (user = AppModel.ReadUserOrUseCurrent())
                            {
                                SetGeneralInfo(user, dto.GameData, _userId.Value);
                            }
                        })
                    .Execute();
            }
        }

        private void SetGeneralInfo(UserReadContext user, UserGameData gameData, long userId)
        {
            Level.SetLocalizedValue("controls-heroInventory-level", gameData.Account.Level);
            Name.Set(gameData.Sector.Name);
            // Artefacts can be bought only from one's own inventory.
            CanBuyArtefacts.Set(_isCurrentUser && BlackMarketItemHelper.HaveArtefacts(user));
            // With no character data the default type 1 is used, otherwise the character's TypeId.
            CharacterId.Set(gameData.CharacterData == null ? DefaultCharacterTypeId : gameData.CharacterData.TypeId);
            InventoryBonuses.Set(gameData, userId);
            LeftSlots.Set2(user, SetSlots(true, gameData));
            RightSlots.Set2(user, SetSlots(false, gameData));

            // No note, or a note without an alliance id, means no alliance; the emblem is updated
            // only when the alliance note is also found.
            var note = AppModel.UserNotes[userId];
            if (note == null || note.AllianceId == null)
            {
                HasAnAlliance.Set(false);
                return;
            }

            var allianceNote = AppModel.AllianceNotes[note.AllianceId.Value];
            var hasAlliance = allianceNote != null;
            HasAnAlliance.Set(hasAlliance);

            if (!hasAlliance)
            {
                return;
            }

            var emblemData = new AllianceEmblemData().Set(allianceNote.Logo, allianceNote.Id);
            AllianceEmblem.Set(emblemData, allianceNote.Name);
        }

        private void SetCurrentUserInfo(UserReadContext user)
        {
            MainStore.Set(user, ProcessItemSelection);
            TemporaryStore.Set(user, ProcessItemSelection, MarkAsDirty);
            KeysContext.RefreshContext();

            DustQuantity.Set(user.Inventory.DustAmount);
            SetKeysQuantity(user);
            TemporaryItemQuantity.Set(user.Inventory.GetTemporaryItemQuantity());
            StoreItemQuantity.Set(user.Inventory.GetStorageItemQuantity());

            // Powdering looks only at the main store, while using also counts the left and right
            // equipped slots.
            HasItemsToPowder.Set(MainStore.Slots.Any(s => s.CanBeSelected));
            // Uses the equipped slots as refilled beforehand in SetGeneralInfo.
            HasItemsToUse.Set(HasItemsToPowder || LeftSlots.Any(s => s.CanBeSelected) || RightSlots.Any(s => s.CanBeSelected));
        }

        /// <summary>
        /// Yields lazily, so the static data is read when Set2 enumerates the result. With 10
        /// active slots, 2 of them lacking item groups: left gets unknown index 0 and active
        /// indexes 2 to 5, right gets unknown index 1 and active indexes 6 to 9. With an odd count
        /// of slots lacking item groups, integer division gives the extra one to the right column.
        /// </summary>
        private IEnumerable<InventorySlotItem.State> SetSlots(bool isLeft, UserGameData gameData)
        {
            var staticSlots = StaticData.Current.InventoryData.InventorySlots.Where(s => s.Kind == InventorySlotKind.Active).ToList();
            var unknownSlots = staticSlots.Where(s => s.InventoryItemGroups.Count == 0).ToList();

            for (var i = isLeft ? 0 : unknownSlots.Count / 2; i < (isLeft ? unknownSlots.Count / 2 : unknownSlots.Count); i++)
            {
                yield return GetNewItem(unknownSlots[i], gameData);
            }

            for (var i = isLeft ? unknownSlots.Count : staticSlots.Count / 2 + unknownSlots.Count / 2; i < (isLeft ? staticSlots.Count / 2 + unknownSlots.Count / 2 : staticSlots.Count); i++)
            {
                yield return GetNewItem(staticSlots[i], gameData);
            }
        }

        /// <summary>
        /// Slots are clickable only in the local player's own inventory, and a click goes to
        /// ProcessItemSelection.
        /// </summary>
        private InventorySlotItem.State GetNewItem(InventorySlotInfo info, UserGameData gameData)
        {
            return new InventorySlotItem.State
                {
                    SlotInfo = info,
                    OnClick = ProcessItemSelection,
                    SlotKind = InventorySlotKind.Active,
                    GameData = gameData,
                    IsClickable = _isCurrentUser
                };
        }

        /// <summary>
        /// Each key item type adds every bought black market item with that id, so two bought keys
        /// of one type plus one of another give 3.
        /// </summary>
        private void SetKeysQuantity(UserReadContext user)
        {
            int count = 0;
            foreach (var item in BlackMarketItemsProvider.ItemsByType(BlackMarketItemTypeId.InventoryKeyItems))
            {
                var id = (BlackMarketItemId)item.Id;
                count += user.BlackMarket.BoughtItems.Count(i => i.TypeId == id);
            }
            KeysQuantity.Set(count);
        }

        #endregion

        #region Item processing

        /// <summary>
        /// Only the stores currently enabled are filtered by the predicate; equipped slots are
        /// deselected when the predicate holds for them.
        /// </summary>
        private void DeselectByCondition(System.Func<InventorySlotItem, bool> predicate)
        {
            if (MainStore.Enabled)
            {
                MainStore.DeselectByCondition(predicate);
            }
            if (TemporaryStore.Enabled)
            {
                TemporaryStore.DeselectByCondition(predicate);
            }
            foreach (var slot in LeftSlots.Concat(RightSlots))
            {
                if (predicate(slot))
                {
                    slot.Deselect();
                }
            }
        }

        /// <summary>
        /// A null, locked or empty slot clears every selection. Otherwise every slot with a
        /// different SlotId is deselected, so only the clicked slot stays selected.
        /// </summary>
        private void ProcessItemSelection(InventorySlotItem item)
        {
            if ((item == null) || item.Locked || (!item.ContainsItem))
            {
                DeselectByCondition(s => true);
            }
            else
            {
                DeselectByCondition(s => s.SlotId != item.SlotId);
            }
            
            // For null both panels are hidden, and the method returns before ShowKeys is touched.
            ShowChestInfo.Set(item != null && item.ContainsChest);
            ShowItemInfo.Set(item != null && item.ContainsItem);

            if (item == null) return;

            // Opening item or chest info hides the keys panel.
            ShowKeys.Set(false);

            if (ShowChestInfo)
            {
                // Both info contexts get OnCloseInfoView, so closing them goes back through this
                // method with null.
                ChestInfoContext.Set(item.InventoryItemId, OnCloseInfoView);
            }

            if (ShowItemInfo)
            {
                ItemInfoContext.Set(item.InventoryItemId, MarkAsDirty, OnCloseInfoView);
            }
        }

        private void OnCloseInfoView()
        {
            // Passing null deselects everything and hides both info panels.
            ProcessItemSelection(null);
        }

        #endregion

        #region Buttons callbacks

        public void OnChangeName()
        {
            AppViewModel.Popups.Open(PopupType.ChangeNamePopup, null);
        }

        public void OnChangeCharacter()
        {
            AppViewModel.Forms.Open(FormType.ChooseCharacterForm, null);
        }

        public void OnOpenKeysInfo()
        {
            // Toggles the keys panel; opening item or chest info sets it back to false.
            ShowKeys.Set(!ShowKeys);
        }

        public void GoToBlackMarket()
        {
            // Opens the black market on its artefacts category.
            AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Categories.Artefacts));
        }

        #endregion
    }
}

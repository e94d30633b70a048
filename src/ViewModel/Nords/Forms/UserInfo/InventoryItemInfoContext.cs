/*
 * Builds the view state for one inventory item's info panel and handles the panel's buttons: use,
 * take off, upgrade, destroy, boost and move to storage. Set stores the item id and two callbacks
 * and marks the context dirty. Refresh then reads the user's inventory and static slot data to
 * fill the bindable properties, and caches flags and the boost price for the button handlers.
 * While the item sits in temporary storage or has a construction in progress, normalized-time
 * refreshes keep a countdown and the boost price current. Each handler runs an inventory command,
 * opens a dialog, popup or form, and then reports through the action-finished callback.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;

using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Inventory.Commands;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Base.Forms.UnitInfo;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Nords.Popups;

namespace Assets.ViewModel.Nords.Forms.UserInfo
{
    public class InventoryItemInfoContext : RefreshableContext
    {
        /// <summary>
        /// Id of the item shown; it has no meaning until Set has run, which _inited records.
        /// </summary>
        private long _artifactId;
        /// <summary>
        /// Active slot the item would go into on Use. It is reset on every refresh and stays null
        /// when the inventory reports no active slot, and OnUse then shows an alert instead of
        /// moving the item.
        /// </summary>
        private int? _targetActiveSlotId;
        private bool _userHasEnoughLevel;
        /// <summary>
        /// Cached by Refresh: true while any inventory item has a non-destruction construction in
        /// progress. OnUpgrade then refuses with a message; _powderingDenied does the same for
        /// destruction.
        /// </summary>
        private bool _upgrageDenied;
        private bool _powderingDenied;
        private bool _inited;
        /// <summary>
        /// Last instant-boost price from SetBoostData, reused by OnBoost for the bank check and the
        /// purchase confirmation.
        /// </summary>
        private Resources _boostCost;
        /// <summary>
        /// Reference to the item captured by Refresh. RefreshOnNormalized resolves it again on each
        /// tick, and OnBoost passes it to the boost command and boost form.
        /// </summary>
        private UserRef<SceneObject> _item;
        private Action _boosted;
        private Action _onActionFinished;

        public readonly Collection<InventoryItemBonusListItem> Bonuses;

        public readonly BoolProperty ShowUseButton;
        public readonly BoolProperty ShowTakeOffButton;
        public readonly BoolProperty ShowUpgradeButton;
        public readonly BoolProperty ShowDestroyButton;
        public readonly BoolProperty ShowBoostButton;
        public readonly BoolProperty ShowMoveButton;
        public readonly BoolProperty ShowProgress;

        public readonly BoolProperty EffectType;
        /// <summary>
        /// True when a boost must be paid in gold directly: the price is not free and the user has
        /// bought no time-boost items.
        /// </summary>
        public readonly BoolProperty ForceBoost;

        public readonly IntProperty RarenessIndex;
        /// <summary>
        /// 1 when the current boost price rounds down to zero gold, otherwise 0.
        /// </summary>
        public readonly IntProperty FreeBoostindicator;

        public readonly FloatProperty Progress;
        public readonly FloatProperty Time;

        public readonly StringProperty LowLevelText;
        public readonly StringProperty CurrentLevel;
        public readonly StringProperty TemporaryTimer;
        public readonly StringProperty ProgressText;
        public readonly StringProperty InventoryItem;
        public readonly StringProperty Name;
        public readonly StringProperty Rareness;
        public readonly StringProperty EffectTitle;
        public readonly StringProperty Kind;
        public readonly StringProperty BoostText;
        public readonly StringProperty BoostCost;

        public InventoryItemInfoContext()
        {
            Bonuses = new Collection<InventoryItemBonusListItem>();

            ShowUseButton = new BoolProperty();
            ShowTakeOffButton = new BoolProperty();
            ShowUpgradeButton = new BoolProperty();
            ShowDestroyButton = new BoolProperty();
            ShowBoostButton = new BoolProperty();
            ShowMoveButton = new BoolProperty();
            ShowProgress = new BoolProperty();

            EffectType = new BoolProperty();
            ForceBoost = new BoolProperty();

            RarenessIndex = new IntProperty();
            FreeBoostindicator = new IntProperty();
            Progress = new FloatProperty();
            Time = new FloatProperty();

            LowLevelText = new StringProperty();
            CurrentLevel = new StringProperty();
            TemporaryTimer = new StringProperty();
            ProgressText = new StringProperty();
            InventoryItem = new StringProperty();
            Name = new StringProperty();
            Rareness = new StringProperty();
            EffectTitle = new StringProperty();
            Kind = new StringProperty();
            BoostText = new StringProperty();
            BoostCost = new StringProperty();
        }


        /// <summary>
        /// Inventory changes are the only event this context enables here; the normalized-time
        /// subscription is switched on separately in Refresh.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Inventory.OnInventoryChanged);
        }

        /// <summary>
        /// Must be called before Refresh can show anything. The callbacks are stored before
        /// MarkAsDirty, so any refresh that follows sees the new item and handlers.
        /// </summary>
        public void Set(long itemId, Action onBoosted, Action onActionFinished)
        {
            _artifactId = itemId;
            _inited = true;
            _boosted = onBoosted;
            _onActionFinished = onActionFinished;
            MarkAsDirty();
        }

        protected override void Refresh(UserReadContext user)
        {
            // Until Set runs, and whenever the item or its static slot definition cannot be found,
            // Refresh returns early and leaves the properties as they were.
            if (!_inited)
                return;
            var item = user.Inventory.GetInventoryItem(_artifactId);
            if (item == null)
                return;
            _item = UserRef.Make(user, item);
            var slot = user.Inventory.GetSlotByInventoryItemId(item.Id);
            // The user's slot record gives only the id; its kind (temporary storage, storage or
            // active) comes from the static slot definitions.
            var currentSlot = StaticData.Current.InventoryData.InventorySlots.FirstOrDefault(s => s.Id == slot.Id);
            if (currentSlot == null)
                return;

            LowLevelText.Set(user.Experience.Level >= item.InventoryItemInfo.MinUserLevel
                ? string.Empty
                : Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_targetLevel", item.InventoryItemInfo.MinUserLevel));

            // A countdown only makes sense in temporary storage, so that case turns on
            // normalized-time refreshes for the expiry timer.
            ShowMoveButton.Set(currentSlot.Kind == InventorySlotKind.TempStorage);
            if (ShowMoveButton.Read())
                Subscriber.EnableOnNormalized(user);

            // Level 0 is shown as an empty string rather than "0".
            CurrentLevel.Set(item.Level != 0 ? item.Level.ToString(CultureInfo.InvariantCulture) : string.Empty);

            Bonuses.Set(GetBonuses(user, item));

            _userHasEnoughLevel = item.InventoryItemInfo.MinUserLevel <= user.Experience.Level;
            _upgrageDenied = user.Inventory.Items.Any(i => i.InProgress && !i.ConstructionInfo.IsDestruction);
            _powderingDenied = user.Inventory.Items.Any(i => i.InProgress && i.ConstructionInfo.IsDestruction);

            // The upgrade button needs a level at least two below MaxLevel. With MaxLevel 5, level
            // 3 passes (3 < 4) but level 4 does not, and items in temporary storage or in progress
            // never show it.
            ShowUpgradeButton.Set(!item.InProgress && item.Level < item.MaxLevel - 1 && 
                                    currentSlot.Kind != InventorySlotKind.TempStorage);
            ShowDestroyButton.Set(!item.InProgress && currentSlot.Kind == InventorySlotKind.Storage);
            ShowTakeOffButton.Set(!item.InProgress && currentSlot.Kind == InventorySlotKind.Active);
            // Use and take off are mutually exclusive for an idle item: active-slot items offer
            // take off, all others offer use.
            ShowUseButton.Set(!item.InProgress && currentSlot.Kind != InventorySlotKind.Active);

            ShowBoostButton.Set(item.InProgress);
            ShowProgress.Set(item.InProgress);
            // An item in progress needs live progress, the boost price and normalized refreshes
            // for its remaining time.
            if (item.InProgress)
            {
                SetProgress(item);
                Subscriber.EnableOnNormalized(user);
                SetBoostData(user, item);
            }

            var targetActiveSlot = user.Inventory.GetActiveSlot(_artifactId);
            _targetActiveSlotId = null;
            if (targetActiveSlot != null)
                _targetActiveSlotId = targetActiveSlot.Id;

            InventoryItem.Set(item.TypeId);
            Name.Set(item.Type.Name);
            RarenessIndex.Set((int)item.Type.InventoryItemInfo.Rareness);
            // Any positive base attack bonus labels the item as attack. Zero or less falls back to
            // the defensive title.
            EffectType.Set(item.InventoryItemInfo.BaseAttackBonus > 0);
            EffectTitle.Set(Localizer.Instance.Localize(!EffectType.Read()
                ? "forms-unitInfo-troopsKindDefensice"
                : "forms-troopsInfo-filterAttack"));
            var type = Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_type");
            var kindString = string.Empty;
            // A group with no case here leaves kindString empty, so Kind becomes the type label
            // followed by a single space.
            switch (item.Type.InventoryItemInfo.Group)
            {
                case InventoryItemGroup.Boots:
                    kindString = Localizer.Instance.Localize("forms-formHero_inventoryItemGroup_boots");
                    break;
                case InventoryItemGroup.ChestArmor:
                    kindString = Localizer.Instance.Localize("forms-formHero_inventoryItemGroup_chestArmor");
                    break;
                case InventoryItemGroup.Gloves:
                    kindString = Localizer.Instance.Localize("forms-formHero_inventoryItemGroup_gloves");
                    break;
                case InventoryItemGroup.Helmet:
                    kindString = Localizer.Instance.Localize("forms-formHero_inventoryItemGroup_hemlet");
                    break;
                case InventoryItemGroup.Ring:
                    kindString = Localizer.Instance.Localize("forms-formHero_inventoryItemGroup_ring");
                    break;
                case InventoryItemGroup.Shield:
                    kindString = Localizer.Instance.Localize("forms-formHero_inventoryItemGroup_shield");
                    break;
                case InventoryItemGroup.Sword:
                    kindString = Localizer.Instance.Localize("forms-formHero_inventoryItemGroup_sword");
                    break;
            }
            Kind.Set(string.Format("{0} {1}", type, kindString));
            // Unmatched rareness values leave Rareness holding whatever it showed before.
            switch (item.Type.InventoryItemInfo.Rareness)
            {
                case InventoryItemRareness.Common:
                    Rareness.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Common"));
                    break;
                case InventoryItemRareness.Uncommon:
                    Rareness.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Uncommon"));
                    break;
                case InventoryItemRareness.Rare:
                    Rareness.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Rare"));
                    break;
                case InventoryItemRareness.Epic:
                    Rareness.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Epic"));
                    break;
            }
        }

        /// <summary>
        /// Progress is read as a percentage and scaled to 0..1, so 45 becomes 0.45. Either value
        /// may be null, and then its property keeps its previous value.
        /// </summary>
        private void SetProgress(SceneObject item)
        {
            var constructionProgress = item.ConstructionInfo.Progress;
            if (constructionProgress != null)
                Progress.Set((float)constructionProgress / 100);

            var leftTime = item.ConstructionInfo.LeftTime;
            if (leftTime == null)
                return;
            Time.Set((float)leftTime.Value.TotalSeconds);
        }

        /// <summary>
        /// Runs on each normalized-time tick after Refresh enables it. It turns itself off when
        /// there is no item, when the temporary-storage time has run out, or when the construction
        /// has finished.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (_item.IsNull)
            {
                Subscriber.DisableOnNormalized();
                return;
            }

            var item = _item.Get(user);

            // Temporary storage takes priority over progress. The remaining time is IssueTime plus
            // the configured storage time minus the normalized now, so a 3600 s limit with 3000 s
            // elapsed shows 600 s.
            if (ShowMoveButton.Read())
            {
                var tempStorageInterval = AppModel.Settings.Features.Inventory.StorageTime;
                var expiration = item.InventoryItemInfo.IssueTime.Add(tempStorageInterval) - user.Normalization.Time;
                if (expiration.TotalSeconds > 0d)
                    TemporaryTimer.Set(FormatHelper.GetDateTimeString(expiration, DateFormatModes.ThreeValues));
                else
                    Subscriber.DisableOnNormalized();
            }
            else
            {
                // The boost price depends on the time left, so it is recomputed together with the
                // progress text on every tick.
                if (item.InProgress && item.ConstructionInfo.LeftTime != null)
                {
                    SetBoostData(user, item);
                    ProgressText.Set(FormatHelper.GetDateTimeString(item.ConstructionInfo.LeftTime.Value, DateFormatModes.Full));
                }
                else
                    Subscriber.DisableOnNormalized();
            }
        }

        /// <summary>
        /// Yields one entry per bonus target whose CalculateBonuses result is not null. The index
        /// counts only yielded entries, so skipped targets leave no gap, and as an iterator it does
        /// its work only when enumerated.
        /// </summary>
        private IEnumerable<InventoryItemBonusListItem.Params> GetBonuses(UserReadContext user, SceneObject item)
        {
            var i = 0;
            foreach (var target in item.InventoryItemInfo.BonusTargets)
            {
                var bonus = item.InventoryItemInfo.CalculateBonuses(item);
                if (bonus == null)
                    continue;

                yield return new InventoryItemBonusListItem.Params(item.TypeId, i);
                i++;
            }
        }

        /// <summary>
        /// A null price leaves all boost properties unchanged. The gold amount is cast to int
        /// before the free check, so a price of 0.4 gold counts as free.
        /// </summary>
        private void SetBoostData(UserReadContext user, SceneObject item)
        {
            _boostCost = user.Shop.GetInstantObjectBoostPrice(item);
            if (_boostCost == null)
                return;
            FreeBoostindicator.Set((int)_boostCost.GoldMoney == 0 ? 1 : 0);
            // Owning time-boost items means the boost form can offer them, so only users without
            // such items and without a free boost are sent to a direct gold purchase.
            ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems) && FreeBoostindicator.Read() != 1);
            BoostCost.Set(_boostCost.GoldMoney.ToString("F0"));
            // Free boosts get the free label, paid optional boosts the normal label, and forced
            // purchases no label, since BoostCost already shows the price.
            if ((int)_boostCost.GoldMoney == 0)
                BoostText.Set(Localizer.Instance.Localize("forms-techInfo-freeBoost"));
            else
                BoostText.Set(!ForceBoost.Read() ? Localizer.Instance.Localize("forms-techInfo-boost") : string.Empty);
        }

        /// <summary>
        /// Calls the callback given to Set, if any.
        /// </summary>
        private void OnActionFinished()
        {
            if (_onActionFinished != null)
                _onActionFinished();     
        }

        /// <summary>
        /// Reports through OnActionFinished in every branch, right after starting the command and
        /// without waiting for it to complete.
        /// </summary>
        public void OnUse()
        {
            if (_targetActiveSlotId == null)
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_alertPutItem"), DialogResult.Ok);
            else
            {
                if(!_userHasEnoughLevel)
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formHero_inventoryItem_needAboveLevel"), DialogResult.Ok);
                else
                {
                    var cmd = new MoveInventoryItemToActiveSlotCmd(_artifactId, _targetActiveSlotId.Value);
                    // The waiting view is blocked while the command runs and unblocked once it
                    // finishes.
                    cmd.IfStarting(cmd2 => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                        .IfFinished(cmd2 => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                        .Execute();
                }
            }
            OnActionFinished();
        }

        /// <summary>
        /// The user is read inside the using block only to find a free storage slot and locked
        /// slots, and is released before any dialog or command runs.
        /// </summary>
        public void OnTakeOff()
        {
            int? freeStorageSlotId;
            bool existLockedSlot;
            using (var user = AppModel.ReadUser())
            {
                freeStorageSlotId = user.Inventory.GetFreeStorageSlotId();
                existLockedSlot = user.Inventory.CheckForLockedSlots();
            }
            if (freeStorageSlotId == null)
            {
                // With no free slot, the alert chosen depends on whether locked slots exist.
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize(existLockedSlot
                                                                                    ? "forms-formHero_inventoryControlDescription_alertRemoveItem"
                                                                                    : "forms-formHero_inventoryControlDescription_noSlotsInStoreAlert"),
                                                    DialogResult.Ok);
            }
            else
            {
                var cmd = new MoveInventoryItemFromActiveSlotCmd(_artifactId, freeStorageSlotId.Value);
                cmd.IfStarting(cmd2 => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                    .IfFinished(cmd2 => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                    .Execute();
            }
            OnActionFinished();
        }

        /// <summary>
        /// Both upgrade and destroy go through the same confirmation popup; IsPowdering tells it
        /// which action is meant.
        /// </summary>
        public void OnUpgrade()
        {
            if (_upgrageDenied)
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formHero_upgradeItemLimit"), DialogResult.Ok);
            else
                AppViewModel.Popups.Open(PopupType.InventoryActionConfirmationPopup,
                                        new InventoryActionConfirmationPopupContext.State {ItemId = _artifactId, IsPowdering = false});
            OnActionFinished();
        }

        public void OnDestroy()
        {
            if (_powderingDenied)
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formHero_powderItemLimit"), DialogResult.Ok);
            else
                AppViewModel.Popups.Open(PopupType.InventoryActionConfirmationPopup,
                                            new InventoryActionConfirmationPopupContext.State{ItemId = _artifactId, IsPowdering = true});
            OnActionFinished();
        }

        /// <summary>
        /// OnBoost follows one of three paths: a free boost buys at once, an optional boost opens
        /// the boost form, and a forced boost asks for purchase confirmation.
        /// </summary>
        public void OnBoost()
        {
            // Shared by the free path and the purchase confirmation. It reports OnActionFinished
            // when the command finishes and calls the boosted callback only on success.
            Action buyBoost = () =>
                {
                    var cmd = new BuyInventoryBoostCmd(_item, null);
                    cmd.IfStarting(cmd2 => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                        .IfFinished(cmd3 =>
                                        {
                                            AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                                            OnActionFinished();
                                        })
                        .IfOk(cmd3 =>
                            {
                                if (_boosted != null)
                                    _boosted();
                            })
                        .Execute();
                };

            // The free path skips the OnActionFinished call below, because buyBoost reports it
            // when its command finishes.
            if (FreeBoostindicator.Read() == 1)
                buyBoost();
            else
            {
                if (!ForceBoost.Read())
                    AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_item));
                else if (MiniBankHelper.CheckAndOpen(_boostCost))
                {
                    AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup,
                        PurchaseConfirmationContext.State.MakePurchaseConfirmation(_boostCost, buyBoost));
                }
                // Reported as soon as the form or popup opens. A confirmed purchase reports a
                // second time when its command finishes.
                OnActionFinished();
            }
        }

        /// <summary>
        /// Unlike the other commands, this one runs without blocking the waiting view. A full
        /// storage shows the same alert text used for locked slots in OnTakeOff.
        /// </summary>
        public void OnMoveToStore()
        {
            int? freeStorageSlotId;
            using (var user = AppModel.ReadUser())
            {
                freeStorageSlotId = user.Inventory.GetFreeStorageSlotId();
            }

            if (freeStorageSlotId == null)
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_alertRemoveItem"), DialogResult.Ok);
            else
            {
                var cmd = new MoveInventoryItemToStorageSlotCmd(_artifactId, freeStorageSlotId.Value);
                cmd.Execute();
            }
            OnActionFinished();
        }
    }
}

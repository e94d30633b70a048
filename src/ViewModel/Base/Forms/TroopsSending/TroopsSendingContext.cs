using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Locations.Towers.Commands;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Units.Payloads;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
using Assets.ViewModel.Base.Popups;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Forms.TroopsSending
{
    public class TroopsSendingContext : FormContext<TroopsSendingContext.State>
    {
        public class State
        {
            public TroopsFilterHelper.FilterSettings FilterSettings;
            public TroopsFilterHelper.Filter Filter;
            public TroopsOrderId OrderId;
            public TroopsPayload SelectedSectorTroopsPayload;
            public Troops SelectedBunkerTroops;
            public bool FromGlobalMap;
        }

        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private TroopsPayload _allSelectedTroopsPayload;
        private UserRef<SceneObject> _commandCenterRef;
        private bool _directionForward;
        private bool _isSendingInProgress;
        private bool _unitSuccessfullySent;
        private bool _ignoreConsumptionLimit;
        private bool _bunkerTroopsVisiblity;
        private double _selectedTroopsConsumption;
        private double _consumptionLimit;
        private EffectItem _effectItem;

        public readonly Collection<TroopItemContext> TroopsList = new Collection<TroopItemContext>();
        public readonly TroopsInfoHeaderContext Header = new TroopsInfoHeaderContext();
        public readonly TroopsContext TroopsInfo = new TroopsContext();
        public readonly TroopsBattlePrametersContext BattlesParameters = new TroopsBattlePrametersContext();
        public readonly TroopsSendingFiltersContext KindIdFilters = new TroopsSendingFiltersContext();
        public readonly BoolProperty BunkerTroopsVisibility = new BoolProperty();
        public readonly BoolProperty SectorTroopsHeaderVisibility = new BoolProperty();
        public readonly BoolProperty ConsiderBunkerTroopsOn = new BoolProperty();
        public readonly BoolProperty LockSendButton = new BoolProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();
        public readonly IntProperty TroopsOrderIdIndex = new IntProperty();
        public readonly IntProperty EffectState = new IntProperty();
        public readonly BoolProperty HasActiveEffect = new BoolProperty();
        public readonly IntProperty BonusPower = new IntProperty();
        public readonly StringProperty BonusTime = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();

        private Dictionary<int, long> _troops = new Dictionary<int, long>();
        private Dictionary<int, long> _allTroops = new Dictionary<int, long>();
        private Dictionary<int, long> _sectorTroops = new Dictionary<int, long>();
        private Dictionary<int, long> _bunkerTroops = new Dictionary<int, long>();

        #region Initialize

        protected override void Initialize(UserReadContext user)
        {
            base.Initialize(user);

            if (CurrentState == null)
            {
                throw new InvalidOperationException("Cannot initialize TroopsSending, wrong state.");
            }

            SetCommandCenterRef(user);
            KindIdFilters.OnSelectTroops = SelectKindIdTroops;
            KindIdFilters.OnUnselectTroops = UnSelectTroops;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Units.OnUnitAdded);
            Subscriber.Enable(user.Units.OnUnitRemoved);
            Subscriber.Enable(user.Units.OnUnitStateChanged);
            Subscriber.Enable(user.Troops.OnTroopsChanged);
            Subscriber.Enable(user.Effect.OnEffectsChanged);

            // The bunker checkbox starts checked only when the order is not a bunker-style order.
            ConsiderBunkerTroopsOn.Set(!TroopsSendingHelper.IsBunkerFunctionality(CurrentState.OrderId, CurrentState.Filter.CategoryFilter));
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // With no active bonus there is nothing to count down, so normalized refreshes are
            // switched off.
            if (_effectItem == null || _effectItem.ActiveState == null)
            {
                Subscriber.DisableOnNormalized();
                return;
            }

            // Shows the time left until the bonus expires, measured against server time.
            BonusTime.Set(FormatHelper.GetDateTimeString(_effectItem.ActiveState.Until - AppModel.ServerTime.UtcNow, DateFormatModes.ThreeValues, false, false, false, false));
        }

        protected override void OnEnabled()
        {
            // Clears the list and the sent state each time the form is shown again, so a reused
            // instance starts fresh.
            TroopsList.Set(null);
            _unitSuccessfullySent = false;
            LockSendButton.Set(false);
        }

        #endregion

        #region Refresh

        protected override void Refresh(UserReadContext user)
        {
            if (CurrentState == null)
            {
                throw new InvalidOperationException("Cannot initialize TroopsSending, wrong state.");
            }

            // Once a send has succeeded or is still pending, refreshes are skipped so the
            // selection being sent is not rebuilt under the command.
            if (_unitSuccessfullySent || _isSendingInProgress)
            {
                return;
            }

            if (!CurrentState.FilterSettings.TargetId.HasValue)
            {
                Log.Error("TroopsSendingContext: Required data missing - CurrentState.FilterSettings.TargetId!");
                return;
            }

            SetBonusInfo(user);

            _directionForward = TroopsSendingHelper.GetDirectionType(CurrentState.Filter.CategoryFilter);
            _ignoreConsumptionLimit = TroopsSendingHelper.IsBunkerFunctionality(CurrentState.OrderId, CurrentState.Filter.CategoryFilter);
            _bunkerTroopsVisiblity = TroopsSendingHelper.AreBunkerTroopsNecessaryToShow(CurrentState.Filter.CategoryFilter, CurrentState.FilterSettings.TargetId.Value);
            _selectedTroopsConsumption = 0;

            BattlesParameters.Set(CurrentState.OrderId, CurrentState.FilterSettings.MapObjTypeId, CurrentState.FilterSettings.TargetId.Value, _ignoreConsumptionLimit);
            BunkerTroopsVisibility.Set(_bunkerTroopsVisiblity);
            TroopsOrderIdIndex.Set((int)CurrentState.OrderId);
            TitleText.SetLocalizedValue(TroopsLocalizationHelper.GetOrderIdTitle(CurrentState.OrderId));
            ButtonText.SetLocalizedValue(TroopsSendingHelper.GetSendButtonText(_directionForward));
            SectorTroopsHeaderVisibility.Set(_bunkerTroopsVisiblity);

            Header.Set(user, new TroopsInfoHeaderContext.Params
            {
                TroopsData = new TroopsFilterHelper.FilterSettings
                {
                    TargetId = CurrentState.Filter.CategoryFilter == TroopsFilterCategories.AllyUnit
                        ? CurrentState.FilterSettings.OwnerId
                        : CurrentState.FilterSettings.TargetId,
                    OwnerId = CurrentState.FilterSettings.OwnerId,
                    MapObjTypeId = CurrentState.FilterSettings.MapObjTypeId,
                    UnitId = CurrentState.FilterSettings.UnitId,
                },
                OrderId = CurrentState.OrderId,
                LoadLocations = LoadLocations,
            });


            SetTroopsInfo(user);
            KindIdFilters.Set(CurrentState.OrderId, _troops);

            // Bunker-style orders ignore the capacity limit, so neither the auto-selection nor the
            // restored selection is applied for them.
            if (!_ignoreConsumptionLimit)
            {
                // With no saved sector or bunker selection this is a fresh open, so the
                // auto-selection rules run; otherwise the selection stored in the state is
                // restored.
                if (CurrentState.SelectedSectorTroopsPayload == null && CurrentState.SelectedBunkerTroops == null)
                {
                    SetCustomKindIdTroopsSelection(user);
                }
                else
                {
                    SetPreviouslySavedTroopsSelection();
                }
            }

            RefreshParameters(user);
        }

        private void SetBonusInfo(UserReadContext user)
        {
            // While the feature flag is off, no effect is looked up and _effectItem keeps its
            // earlier value.
            if (!AppModel.Settings.Features.BlackMarket.EffectAttackPowerBonusEnabled)
            {
                EffectState.Set((int)EffectItemStates.None);
                return;
            }

            EffectItemStates effectState = EffectItemStates.None;

            switch (CurrentState.OrderId)
            {
                case TroopsOrderId.Occupation:
                case TroopsOrderId.Robbery:
                    effectState = EffectItemStates.AttackEffect;
                    break;
                case TroopsOrderId.Reinforcement:
                    effectState = EffectItemStates.DeffenceEffect;
                    break;
            }

            // Orders other than occupation, robbery and reinforcement leave the state at None but
            // still look up the defence-power effect.
            EffectTypeId effectTypeId = effectState == EffectItemStates.AttackEffect
                ? EffectTypeId.UserAttackPowerBonus
                : EffectTypeId.UserDefensePowerBonus;

            _effectItem = user.Effect.GetActiveEffect(effectTypeId, AppModel.UserId);

            EffectState.Set((int)effectState);

            var enabled = _effectItem != null && _effectItem.ActiveState != null;

            if (enabled)
                Subscriber.EnableOnNormalized();

            HasActiveEffect.Set(enabled);
            // A null power counts as 0, and the value is truncated to int.
            BonusPower.Set(enabled ? (int)(_effectItem.ActiveState.Power ?? 0) : 0);
        }

        private void SetTroopsInfo(UserReadContext user)
        {
            // Intelligence orders filter to recon troops; every other order filters to attacking
            // troops.
            CurrentState.Filter.KindIdfilter = CurrentState.OrderId == TroopsOrderId.Intelligence
                ? TroopsKindId.Recon
                : TroopsKindId.Attacking;

            _sectorTroops = TroopsFilterHelper.GetFilteredTroops(user, CurrentState.Filter.CategoryFilter, CurrentState.FilterSettings);
            // Bunker troops are loaded only when they should be shown; otherwise they are null and
            // the combined pool is just the sector troops.
            _bunkerTroops = !_bunkerTroopsVisiblity
                ? null
                : TroopsFilterHelper.GetFilteredTroops(user, TroopsFilterCategories.ThisUserInBunker, new TroopsFilterHelper.FilterSettings());

            _allTroops = _bunkerTroops == null ? _sectorTroops : TroopsSendingHelper.AddTwoDictionaries(_sectorTroops, _bunkerTroops);

            _consumptionLimit = user.Units.GetTroopsLimitConsumption((int)CurrentState.FilterSettings.TargetId.Value, false);
            _troops = SetCurrTroops(ConsiderBunkerTroopsOn.Value);

            TroopsInfo.Set(user,
                _allTroops,
                CurrentState.Filter,
                CurrentState.FilterSettings.OwnerId.HasValue && CurrentState.FilterSettings.OwnerId != AppModel.UserId
                    ? TroopsOwnerType.Foreigh
                    : TroopsOwnerType.Own,
                _bunkerTroops,
                TroopsUsageType.Selectable);

            TroopsList.Set(TroopsInfo.GetSectorAndBunkerTroopsList(user, RefreshParameters, null, _bunkerTroopsVisiblity));
        }

        private bool CheckIfConsumptionLimitWasReached(UserReadContext user, bool considerEquality)
        {
            if (considerEquality)
            {
                // Here the limit counts as reached only when the selection strictly exceeds it;
                // for example, a limit of 100 with 100 selected is not reached, but 100.5 selected
                // is.
                return _consumptionLimit - _selectedTroopsConsumption < 0;
            }

            // Without equality, the decision is left to the units model, which gets the saved
            // sector payload (an empty payload when none is saved) and the bunker troops.
            return user.Units.TroopsLimitIsReached((int)CurrentState.FilterSettings.TargetId.Value,
                CurrentState.SelectedSectorTroopsPayload == null ? new TroopsPayload() : CurrentState.SelectedSectorTroopsPayload,
                CurrentState.SelectedBunkerTroops);
        }

        private bool CheckKindIdConsumtion(UserReadContext user, TroopsKindId kindId, double spareConsumption)
        {
            var currSelectionConsumption = TroopsKindIdFiltersHelper.GetSelectedKindIdConsumption(kindId, _allSelectedTroopsPayload.Troops);
            var consumptionRelativeToCurrSelection = GetSuitableTroopsConsumption(user, kindId, spareConsumption + currSelectionConsumption, false);

            // The filter counts as active only when something of this kind is already selected and
            // that amount is at least what would fit in the current spare capacity plus the amount
            // already selected.
            return currSelectionConsumption > double.Epsilon && currSelectionConsumption >= consumptionRelativeToCurrSelection;
        }

        private bool CheckConsumption(UserReadContext user)
        {
            if (_ignoreConsumptionLimit || CheckIfConsumptionLimitWasReached(user, false))
            {
                return true;
            }

            return TroopsSendingHelper.OnConsumptionLimitWasReached(user);
        }

        private double GetSuitableTroopsConsumption(UserReadContext user, TroopsKindId kindId, double spareConsumption, bool baseOnCurrSelection)
        {
            // The source pool depends on two switches: sector troops only, or sector plus bunker,
            // and either every available troop or only the troops still unselected in the list.
            var dictionary = !ConsiderBunkerTroopsOn.Value
                ? (!baseOnCurrSelection ? _sectorTroops : TroopsSendingHelper.GetUnselectedTroops(TroopsList, false))
                : (!baseOnCurrSelection ? _allTroops : TroopsSendingHelper.GetUnselectedTroops(TroopsList, null));

            double consumption;
            TroopsKindIdFiltersHelper.GetComsumptionSuitableTroops(user, kindId, dictionary, spareConsumption, CurrentState.OrderId, out consumption);

            return consumption;
        }

        private bool CheckConsumptionOnTypeSelection(UserReadContext user, TroopsKindId kindId)
        {
            var limitIsReached = CheckIfConsumptionLimitWasReached(user, true);
            var spareConsumption = _consumptionLimit - _selectedTroopsConsumption;
            var kindIdConsumption = GetSuitableTroopsConsumption(user, kindId, spareConsumption, false);

            // The third clause treats a suitable-troops consumption of exactly -1 as a pass, so
            // selection goes ahead without the limit prompt whenever the helper reports -1.
            if (_ignoreConsumptionLimit || !limitIsReached && kindIdConsumption > 0 || Math.Abs(kindIdConsumption - (-1)) <= double.Epsilon)
            {
                return true;
            }

            return TroopsSendingHelper.OnConsumptionLimitWasReached(user);
        }

        private void SelectConsumptionAvailableTroops(UserReadContext user, TroopsKindId kindId, TroopsOrderId orderId)
        {
            // Spare capacity may be negative when the selection already exceeds the limit; the
            // helper receives it unchanged.
            var spareConsumption = _consumptionLimit - _selectedTroopsConsumption;
            var boundaryTroops = new Dictionary<int, long>();
            var dictionary = !ConsiderBunkerTroopsOn.Value
                ? _sectorTroops
                : _allTroops;

            var suitableTroops = TroopsKindIdFiltersHelper.GetComsumptionSuitableTroops(user, kindId, dictionary, spareConsumption, orderId);
            if (suitableTroops == null)
            {
                return;
            }

            Dictionary<int, long> troops;
            if (ConsiderBunkerTroopsOn.Value)
            {
                // When bunker troops are considered, the suitable set is split so that troops
                // beyond the sector counts go to boundaryTroops and are selected from the bunker
                // side.
                TroopsSendingHelper.MergeDictionary(suitableTroops.CountByType, _sectorTroops, out troops, out boundaryTroops);
            }
            else
            {
                troops = suitableTroops.CountByType;
            }

            if (troops.Count > 0)
            {
                TroopsSendingHelper.SelectCustomTroops(TroopsList, troops, false);
            }

            if (boundaryTroops.Count > 0)
            {
                TroopsSendingHelper.SelectCustomTroops(TroopsList, boundaryTroops, true);
            }
        }

        private void RefreshParameters(UserReadContext user)
        {
            if (CurrentState == null)
            {
                return;
            }

            // The payloads must be rebuilt before consumption is computed, because consumption is
            // read from _allSelectedTroopsPayload.
            GetSelectedTroops();
            _selectedTroopsConsumption = TroopsParametersHelper.GetTroopsConsumption(_allSelectedTroopsPayload.Troops);

            TroopsBattlePrametersContext.Params paramss = new TroopsBattlePrametersContext.Params();
            paramss.Troops = TroopsList;
            paramss.GeneralTroopsPayload = _allSelectedTroopsPayload;
            paramss.LoadLocations = LoadLocations;
            paramss.SelectedTroopsConsumption = _selectedTroopsConsumption;
            paramss.ConsumptionLimit = _consumptionLimit;
            BattlesParameters.RefreshParameters(user, paramss);
            // Filter activity depends on the consumption just computed, so it is checked last.
            CheckKindIdTroopsSelection(user);
            
        }

        private Dictionary<int, long> SetCurrTroops(bool considerBuncer)
        {
            // true selects sector plus bunker troops, false selects sector troops only.
            return considerBuncer ? _allTroops : _sectorTroops;
        }

        private void SetPreviouslySavedTroopsSelection()
        {
            var sectorPayload = CurrentState.SelectedSectorTroopsPayload;
            var bunkerPayload = CurrentState.SelectedBunkerTroops;

            if (sectorPayload != null)
            {
                TroopsSendingHelper.SelectCustomTroops(TroopsList, sectorPayload, false);
            }

            if (bunkerPayload == null)
            {
                return;
            }

            TroopsSendingHelper.SelectCustomTroops(TroopsList, bunkerPayload.CountByType, true);
        }

        private void SelectKindIdTroops(UserReadContext user, TroopsKindId kindId)
        {
            if (!_ignoreConsumptionLimit)
            {
                SelectConsumptionAvailableTroops(user, kindId, CurrentState.OrderId);
            }
            else
            {
                TroopsSendingHelper.SelectAllKindIdTroops(TroopsList, kindId);
            }
        }

        private void UnSelectTroops(TroopsKindId kindId)
        {
            // All clears every row; otherwise only rows whose KindId matches are cleared.
            foreach (var troops in TroopsList.Where(t => kindId == TroopsKindId.All || t.KindId.Value == (int)kindId))
            {
                troops.SendTroop.UnselectMaxTroopsAmount();
            }

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                RefreshParameters(user);
            }
        }

        private void GetSelectedTroops()
        {
            var orderId = _directionForward
                ? CurrentState.OrderId
                : TroopsOrderId.Return;

            _allSelectedTroopsPayload = TroopsSendingHelper.GetSelectedTroopsPayload(TroopsList, null, orderId, CurrentState.FilterSettings.TowerUnitSlotId);
            // The combined payload feeds the consumption and parameter display, while the
            // sector-only payload stored in the state is what SendTroops actually sends.
            CurrentState.SelectedSectorTroopsPayload = TroopsSendingHelper.GetSelectedTroopsPayload(TroopsList, true, orderId, CurrentState.FilterSettings.TowerUnitSlotId);

            // For bunker-style orders the saved bunker selection is left untouched.
            if (_ignoreConsumptionLimit)
            {
                return;
            }

            CurrentState.SelectedBunkerTroops = TroopsSendingHelper.GetTroops(TroopsSendingHelper.GetSelectedTroopsDictionary(TroopsList, false));
        }

        #endregion

        #region Public Actions

        private void SelectKindIdTroops(TroopsKindId troopsKindId)
        {
            if (_unitSuccessfullySent)
            {
                return;
            }

            // Troops of this kind are cleared first, so a repeated kind selection starts again
            // from zero instead of adding to the earlier picks.
            UnSelectTroops(troopsKindId);

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // If the limit check fails, the kind stays unselected after the clear above.
                if (!CheckConsumptionOnTypeSelection(user, troopsKindId))
                {
                    return;
                }

                SelectKindIdTroops(user, troopsKindId);
                RefreshParameters(user);
            }
        }

        private void SetCustomKindIdTroopsSelection(UserReadContext user)
        {
            // Auto-selection applies only to players at level 20 or below who are sending forward;
            // everyone else starts with nothing selected.
            if (user.Experience.Level <= 20 && _directionForward)
            {
                CustomTroopsSelection(CurrentState.OrderId);

                return;
            }

            UnSelectTroops(TroopsKindId.All);
        }

        private void CheckKindIdTroopsSelection(UserReadContext user)
        {
            if (!KindIdFilters.TroopsExistance.Value)
            {
                return;
            }

            var spareConsumption = _consumptionLimit - _selectedTroopsConsumption;
            foreach (var filterContext in KindIdFilters.Filters)
            {
                bool selected = CheckTroopsKindSelectionActivity(user, filterContext.KindId, spareConsumption);
                filterContext.SetSelection(selected);
            }
        }

        public void CustomTroopsSelection(TroopsOrderId orderId)
        {
            // Orders not listed here fall back to All, which selects every kind.
            var kindId = TroopsKindId.All;
            switch (orderId)
            {
                case TroopsOrderId.Occupation:
                case TroopsOrderId.Robbery:
                    kindId = TroopsKindId.Attacking;
                    break;
                case TroopsOrderId.Reinforcement:
                    kindId = TroopsKindId.Defensive;
                    break;
                case TroopsOrderId.Intelligence:
                    kindId = TroopsKindId.Recon;
                    break;
            }

            SelectKindIdTroops(kindId);
        }

        public bool CheckTroopsKindSelectionActivity(UserReadContext user, TroopsKindId kindId, double spareConsumption)
        {
            return !_ignoreConsumptionLimit && CheckKindIdConsumtion(user, kindId, spareConsumption) || TroopsKindIdFiltersHelper.CheckIfAllKindIdTroopsSelected(TroopsList, kindId, ConsiderBunkerTroopsOn.Value);
        }

        private void SetCommandCenterRef(UserReadContext user)
        {
            SceneObject sceneObject = user.Sector.GetBuildingsByType(Assets.Model.Base.Gameplay.Common.SceneObjectTypes.BuildingTypeId.BuildingIdCommandCenter).FirstOrDefault();
            _commandCenterRef = new UserRef<SceneObject>(user, sceneObject);
        }

        private void LoadLocations()
        {
            var cmd = new GetLocationsCmd();

            cmd.IfStarting(c =>
                {
                    IsLoading.Set(true);
                })
                .IfOk(c =>
                {
                    // A successful load marks the form dirty so it refreshes with the new
                    // locations.
                    IsLoading.Set(false);
                    MarkAsDirty();
                })
                .Execute();
        }

        private void SendTroops(TroopsPayload troopsPayload, Troops bunkerTroops)
        {
            if (_unitSuccessfullySent)
            {
                return;
            }

            if (!CurrentState.FilterSettings.TargetId.HasValue)
            {
                Log.Error("TroopsSendingContext.SendTroops: Unable to send troops because required data missing - CurrentState.FilterSettings.TargetId!");
                return;
            }

            _isSendingInProgress = true;

            // Returning troops from a tower slot uses its own command with the absolute target id;
            // the map send path is not used in that case.
            if (CurrentState.SelectedSectorTroopsPayload.Order == TroopsOrderId.Return && CurrentState.FilterSettings.TowerUnitSlotId != null)
            {
                var cmd = new ReturnUnitFromTowerSlotCmd(Math.Abs(CurrentState.FilterSettings.TargetId.Value), CurrentState.FilterSettings.TowerUnitSlotId.Value, troopsPayload, false);

                cmd.IfOk(c =>
                    {
                        OnOkSendTroopsActions();
                    })
                    .IfFinished(c =>
                    {
                        OnFinishedSendTroopsActions();
                    })
                    .Execute();

                return;
            }

            var pos = new MapPos();
            using (var user = AppModel.ReadUser())
            {
                pos = TroopsInfoHelper.GetMapPos(user, CurrentState.FilterSettings.MapObjTypeId, CurrentState.FilterSettings.TargetId.Value);
            }

            // This check follows the position lookup. If it fails, the method clears
            // _isSendingInProgress itself before returning, since no finished callback runs.
            if (!CurrentState.FilterSettings.OwnerId.HasValue)
            {
                Log.Error("TroopsSendingContext.SendTroops: Unable to send troops because required data missing - CurrentState.FilterSettings.OwnerId!");
                _isSendingInProgress = false;
                return;
            }

            var cmdd = new UnitSendCmd(CurrentState.FilterSettings.OwnerId.Value, CurrentState.FilterSettings.TargetId.Value, null, troopsPayload, CurrentState.FilterSettings.MapObjTypeId, bunkerTroops, pos, null);

            cmdd.IfOk(c =>
                {
                    OnOkSendTroopsActions();
                })
                .IfFinished(c =>
                {
                    OnFinishedSendTroopsActions();
                })
                .Execute();
        }

        private void OnOkSendTroopsActions()
        {
            // Setting this flag blocks any further sends, checkbox toggles and refreshes on this
            // form.
            _unitSuccessfullySent = true;
            LockSendButton.Set(true);

            // The order has to be read before the payload reference is cleared on the next lines.
            bool isReturn = CurrentState.SelectedSectorTroopsPayload.Order == TroopsOrderId.Return;
            CurrentState.SelectedBunkerTroops = null;
            CurrentState.SelectedSectorTroopsPayload = null;

            // The HUD is closed only when the target owner is the current user.
            var needToCloseHud = CurrentState.FilterSettings.OwnerId == AppModel.UserId;
            TroopsSendingHelper.OnUnitSuccesfullySend(_ignoreConsumptionLimit, needToCloseHud, _commandCenterRef, CurrentState.FromGlobalMap, isReturn);
        }
        
        private void OnFinishedSendTroopsActions()
        {
            _isSendingInProgress = false;
            AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
        }

        [UsedImplicitly]
        public void OnClickSendTroops()
        {
            if (!AppModel.IsActive || CurrentState == null || _unitSuccessfullySent)
            {
                return;
            }

            // A second click while a send is in flight only blocks input with the waiting view; it
            // never starts another command.
            if (_isSendingInProgress)
            {
                AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);

                return;
            }

            if (!TroopsSendingHelper.CheckTroopsSelection(_allSelectedTroopsPayload))
            {
                return;
            }

            var troops = _allSelectedTroopsPayload.Troops;
            // An empty bunker selection is passed to the command as null.
            Troops bunkerTroops = CurrentState.SelectedBunkerTroops == null || CurrentState.SelectedBunkerTroops.IsEmpty
                ? null
                : CurrentState.SelectedBunkerTroops;

            using (var user = AppModel.ReadUser())
            {
                if (!CheckConsumption(user))
                {
                    return;
                }

                if (CurrentState.OrderId == TroopsOrderId.Robbery || CurrentState.OrderId == TroopsOrderId.Occupation)
                {
                    if (!TroopsKindIdFiltersHelper.CheckReconSelectionForAttack(troops))
                    {
                        return;
                    }

                    // The confirmation callback may send by itself, so returning here stops the
                    // send below from running a second time.
                    if (!TroopsKindIdFiltersHelper.CheckDefenceSelectionForAttack(user, troops, () => SendTroops(CurrentState.SelectedSectorTroopsPayload, bunkerTroops)))
                    {
                        return;
                    }
                }
            }

            SendTroops(CurrentState.SelectedSectorTroopsPayload, bunkerTroops);
        }

        [UsedImplicitly]
        public void OnCheckBoxClick()
        {
            if (_unitSuccessfullySent)
            {
                return;
            }

            ConsiderBunkerTroopsOn.Set(!ConsiderBunkerTroopsOn.Value);

            using (var user = AppModel.ReadUser())
            {
                KindIdFilters.RefreshSelection(user);
            }

            // The bunker toggle flips the pool used by later kind selections; the existing list
            // selection is left as it is.
            _troops = SetCurrTroops(ConsiderBunkerTroopsOn.Value);
        }

        public void OnBonusClick()
        {
            // Any state other than AttackEffect, None included, opens the popup for defence power.
            EffectTypeId effectType = EffectState.Value == (int)EffectItemStates.AttackEffect
                ? EffectTypeId.UserAttackPowerBonus
                : EffectTypeId.UserDefensePowerBonus;

            AppViewModel.Popups.Open(PopupType.EffectProlongationPopup, new ProlongationPopupContext.State
                {
                    EffectType = effectType
                });
        }

        #endregion

        #region Enums

        public enum EffectItemStates
        {
            None = 0,
            AttackEffect = 1,
            DeffenceEffect = 2
        }

        #endregion
    }
}

/*
 * Runs the view model behind the unit info form, which trains a chosen number of troops and checks
 * the order against resources, per-hour consumption and the group's training queue time limit. Set
 * stores the unit type, owner type and quest flag; Refresh then derives per-unit training time,
 * cost, the queue limit and the slider range. Slider steps and changes recompute a flag that is
 * true when the order fits in the queue. OnBuy checks consumption, then BuyUnits either sends
 * BuyTroopsCmd straight away or offers the largest count that still fits.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.UnitShop;
using Assets.ViewModel.Base.Popups;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.ViewModel.Base.Forms.UnitInfo
{
    /// <summary>
    /// Unit info form context that fills the base form's cost, quantity and training-time values
    /// for one troop type.
    /// </summary>
    public class UnitInfoDefaultContext : UnitInfoBaseContext
    {
        private TroopsOwnerType _troopsOwnerType;
        private bool _byQuest;
        private bool _isStrategist;

        /// <summary>
        /// Seconds to train one unit after bonuses; every total time is this value times the
        /// selected quantity.
        /// </summary>
        private double _unitTrainingTime;

        /// <summary>
        /// Longest queue span the unit's group may hold, taken from the user's per-group hour
        /// limits in Refresh.
        /// </summary>
        private TimeSpan _trainingTimeLimitation;
        /// <summary>
        /// Building type used in queue-full messages and to look up the building's level; it stays
        /// null until SetTargetBuildingType finds a match, and BuyUnits stops while it is null.
        /// </summary>
        private SceneObjectType _targetBuildingType;

        public UnitInfoDefaultContext()
        {
        }

        /// <summary>
        /// Starts both costs empty, so types that skip the own-troops branch in Refresh keep a zero
        /// cost.
        /// </summary>
        protected override void OnEnabled()
        {
            FullCost = new Resources();
            CurrentUnitCost = new Resources();
        }

        /// <summary>
        /// Only stores what Refresh reads; nothing is recomputed here.
        /// </summary>
        public void Set(SceneObjectType type, TroopsOwnerType troopsOwnerType, bool byQuest, bool nonBuyingSource)
        {
            CurrentUnitType = type;
            _troopsOwnerType = troopsOwnerType;
            _byQuest = byQuest;
        }

        protected override void Refresh(Model.Base.Gameplay.UserReadContext user)
        {
            if (CurrentUnitType == null)
                return;

            // For non-troop types the strategist flag keeps its earlier value.
            if (CurrentUnitType.IsTroop)
            {
                _isStrategist = CurrentUnitType.TroopsInfo.SupportParameters != null;
            }

            // Training time is taken from the level-1 construction seconds, or 0 when the type has
            // no sale info.
            var time = (long)(CurrentUnitType.SaleableInfo != null ? CurrentUnitType.SaleableInfo.GetLevelInfo(1).ConstructionSeconds : 0);
            _unitTrainingTime = Common.Misc.TroopsHelper.GetTrainingTimeWithBonuses(user, CurrentUnitType.Id, time, _troopsOwnerType);

            double hoursLimit = 0;
            if (user.ConstructionData.TroopsQueueHoursLimit != null)
            {
                // The table is keyed by the group id cast to int.
                user.ConstructionData.TroopsQueueHoursLimit.TryGetValue((int)CurrentUnitType.TroopsInfo.GroupId, out hoursLimit);
            }
            // If there is no limit table or no entry for this group, hoursLimit stays 0. Then any positive
            // training time exceeds the limit.
            _trainingTimeLimitation = TimeSpan.FromHours(hoursLimit);

            // Cost, training time text and target building are only filled for the user's own
            // non-robot troops.
            if (_troopsOwnerType == TroopsOwnerType.Own &&
                        CurrentUnitType.TroopsInfo.GroupId != TroopsGroupId.Robots)
            {
                var so = user.Buying.GetBuyingObject(CurrentUnitType);
                if (so != null && so.SaleableInfo != null)
                    CurrentUnitCost = so.SaleableInfo.Price;
                // FullCost is a copy, so scaling it for display leaves the per-unit cost
                // unchanged.
                FullCost = CurrentUnitCost.Clone();

                FullTrainingTime.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(_unitTrainingTime), DateFormatModes.ThreeValues, false, false, false, false));
                SetTargetBuildingType(user);
            }

            CheckAvailableQuantity(user);

            // Strategist units keep the current slider value; others start at one unit, or reset
            // their cost display when none can be bought.
            if (!_isStrategist)
            {
                if (MaxUnitQuantity.Value != 0)
                {
                    SliderSelectorValue.Set(1);
                }
                else
                {
                    ResetUnitCostParameters(user);
                }
            }

            // A non-positive input still shows the cost of one unit, so an empty selection never
            // displays zero.
            RequiredResources.Set(Resources.Scale(FullCost, InputSelectorValue.Value <= 0 ? 1 : InputSelectorValue.Value), string.Empty, null, 0);
            // This sets the fit flag for the current slider value against the queued time. Quest
            // orders skip the queue check and count as fitting.
            TrainingTimeLimitExceeded.Set(_byQuest || TimeSpan.FromSeconds(_unitTrainingTime * (int)Math.Round(SliderSelectorValue.Value)) + user.Troops.Factory.GetGroupQueueTime(user, CurrentUnitType.TroopsInfo.GroupId) <= _trainingTimeLimitation);
        }

        /// <summary>
        /// Takes the first sector building whose type id matches the troop group's production
        /// building; with no match the field keeps its previous value.
        /// </summary>
        private void SetTargetBuildingType(Model.Base.Gameplay.UserReadContext user)
        {
            var bTypeId = GetBuildingTypeId();

            var building = user.Sector.Buildings.FirstOrDefault(b => b.TypeId == bTypeId);
            if (building != null)
            {
                _targetBuildingType = building.Type;
            }
        }

        /// <summary>
        /// Maps a troop group to the building that trains it, falling back to barracks for any
        /// other group.
        /// </summary>
        private int GetBuildingTypeId()
        {
            switch (CurrentUnitType.TroopsInfo.GroupId)
            {
                case TroopsGroupId.Infantry:
                    return BuildingTypeId.BuildingIdBarracks;
                case TroopsGroupId.Armoured:
                    return BuildingTypeId.BuildingIdMotorizedInfantryFactory;
                case TroopsGroupId.Artillery:
                    return BuildingTypeId.BuildingIdArtillerySystemsCenter;
                case TroopsGroupId.Aerospace:
                    return BuildingTypeId.BuildingIdAirbase;
                default:
                    return BuildingTypeId.BuildingIdBarracks;
            }
        }

        /// <summary>
        /// With a quest, the range is 0 to 1 and the method returns before the queue values are
        /// touched.
        /// </summary>
        public override void CheckAvailableQuantity(Model.Base.Gameplay.UserReadContext user)
        {
            if (CurrentUnitType == null)
                return;

            if (_byQuest)
            {
                MinUnitQuantity.Set(0);
                MinUnitQuantityLabel.Set(0);
                MaxUnitQuantity.Set(1);
                return;
            }

            // The upper bound is how many units the raw resources pay for at the per-unit cost.
            var count = UnitBuyingQuantityHelper.CaltulateAvalaibelQuantity(user.Resources.Raw, CurrentUnitCost);
            // When 0 or 1 units are affordable the minimum drops to 0, so the slider can still
            // rest at zero.
            MinUnitQuantity.Set(count == 0 || count == 1 ? 0 : 1);
            MinUnitQuantityLabel.Set(count == 0 || count == 1 ? 0 : 1);
            MaxUnitQuantity.Set(count);

            var qTime = user.Troops.Factory.GetGroupQueueTime(user, CurrentUnitType.TroopsInfo.GroupId);
            // Shows the queue time still free, the group limit minus what is already queued.
            QueueTrainingTime.Set(FormatHelper.GetDateTimeString(_trainingTimeLimitation-qTime, DateFormatModes.Full, false, true, false, false));

            var val = (int)Math.Round(SliderSelectorValue.Value);
            var selectedTime = TimeSpan.FromSeconds(_unitTrainingTime * val);
            // Refresh overwrites this flag right after calling here with its quest-aware version.
            TrainingTimeLimitExceeded.Set(selectedTime + qTime <= _trainingTimeLimitation);
        }

        /// <summary>
        /// The rounded slider value becomes the input value; at 0 the time and cost displays keep
        /// their previous values.
        /// </summary>
        protected override void ChangeSelectedValue()
        {
            var val = (int)Math.Round(SliderSelectorValue.Value);
            var time = TimeSpan.FromSeconds(_unitTrainingTime * val);
            TrainingTimeLimitExceeded.Set(CanBuyTroops(time));
            InputSelectorValue.Set(val);
            if (val == 0)
                return;

            FullTrainingTime.Set(FormatHelper.GetDateTimeString(time, DateFormatModes.Full));
            RequiredResources.Set(Resources.Scale(FullCost, InputSelectorValue.Value));
        }

        /// <summary>
        /// Reads a fresh user to get the current queue time; reports false whenever the app model
        /// is inactive.
        /// </summary>
        bool CanBuyTroops(TimeSpan fullTrainingTime)
        {
            if (!Model.Base.AppModel.IsActive)
                return false;

            TimeSpan gt;
            using (var user = Model.Base.AppModel.ReadUserOrUseCurrent())
                gt = user.Troops.Factory.GetGroupQueueTime(user, CurrentUnitType.TroopsInfo.GroupId);
            
            return fullTrainingTime + gt <= _trainingTimeLimitation;
        }

        /// <summary>
        /// Stops at the maximum, so the slider never passes the affordable count.
        /// </summary>
        protected override void IncreaseValue()
        {
            var val = Math.Round(SliderSelectorValue.Value);
            if (val >= MaxUnitQuantity.Value)
                return;

            SliderSelectorValue.Set(val += 1);
        }

        protected override void DecreaseValue()
        {
            var val = (int)Math.Round(SliderSelectorValue.Value);
            // The slider is locked when at most one unit can be bought.
            if (val <= MinUnitQuantity.Value || MaxUnitQuantity.Value == 0 || MaxUnitQuantity.Value == 1)
                return;

            SliderSelectorValue.Set(val -= 1);
        }

        /// <summary>
        /// The user is read and released before any popup opens; the consumption check gets a map
        /// from unit id to quantity.
        /// </summary>
        protected override void OnBuy()
        {
            int quantity;
            bool successCheckConsumption;
            using (var user = Model.Base.AppModel.ReadUser())
            {
                quantity = InputSelectorValue.Value;
                successCheckConsumption = user.Troops.CheckOperationIsSafe(new Dictionary<int, long> { { CurrentUnitType.Id, quantity } });
            }

            if (!successCheckConsumption)
            {
                AppViewModel.Popups.Open(PopupType.AlertPopup, new AlertPopupContext.State
                {
                    Buttons = DialogResult.Ok | DialogResult.Cancel,
                    Message = Localizer.Instance.Localize("popups-ConsumptionPerHourExceedPopup-message"),
                    OnDialogResult = OnCunsumptionExceedDialogResult
                });
            }
            else
            {
                ShowBuyingConfirmationPopup();
            }
        }

        /// <summary>
        /// Only Ok continues to the purchase confirmation; Cancel ends the flow.
        /// </summary>
        private void OnCunsumptionExceedDialogResult(DialogResult res)
        {
            if (res == DialogResult.Ok)
            {
                ShowBuyingConfirmationPopup();
            }
        }

        /// <summary>
        /// The checks run in order: missing input, missing type (which marks the context dirty),
        /// the bank check on the unit cost, then quantity, troop info, app state and target
        /// building.
        /// </summary>
        protected override void BuyUnits()
        {
            var usCost = CurrentUnitCost;
            if (InputSelectorValue == null)
                return;

            var count = InputSelectorValue.Value;
            if (CurrentUnitType == null)
            {
                MarkAsDirty();
                return;
            }

            var so = SceneObjectFactory.MakeBuyingTroops(CurrentUnitType, count);
            if (!MiniBankHelper.CheckAndOpen(usCost) || so == null)
                return;

            if (count == 0 || CurrentUnitType.TroopsInfo == null || !AppModel.IsActive || _targetBuildingType == null)
                return;            

            // The flag holds true when the order fits in the queue, so only then is the command
            // sent unchanged.
            if (TrainingTimeLimitExceeded)
            {
                ExecuteCommand(so);
            }
            else
            {
                ProcessTrainingTimeOverhead(count);
            }
        }

        /// <summary>
        /// Offers to train only as many units as fit in the free queue time, or reports a full
        /// queue.
        /// </summary>
        void ProcessTrainingTimeOverhead(int quantity)
        {
            TimeSpan qt;
            bool maxLevelReached;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                qt = user.Troops.Factory.GetGroupQueueTime(user, CurrentUnitType.TroopsInfo.GroupId);
                var building = user.Sector.GetBuildingByType(_targetBuildingType.Id);
                maxLevelReached = building != null && building.Level == building.MaxLevel;
            }

            var freeTrainingSpace = _trainingTimeLimitation - qt;
            // One second is subtracted so an exact fit rounds down. Example: limit 10h (36000s),
            // queued 2h (7200s), 600s per unit gives (28800 − 1) / 600 = 47.99, so 47 units rather
            // than 48.
            var count = (int)((freeTrainingSpace.TotalSeconds - 1) / _unitTrainingTime);
            if (count <= 0)
            {
                // The message names the building to upgrade unless it is already at its maximum
                // level.
                var movingForwardMessage = !maxLevelReached
                    ? Localizer.Instance.Localize("forms-unitInfo-fullQueueAlert", _targetBuildingType.Name)
                    : Localizer.Instance.Localize("forms-unitInfo-fullQueueAler-maxLevelReached");

                AppViewModel.Dialogs.OpenMessageBox(movingForwardMessage, DialogResult.Ok);
            }
            else
            {
                var fullTrainingTimeStr = FormatHelper.GetDateTimeString(_trainingTimeLimitation, DateFormatModes.Short, false, true, false, false);
                var qtStr = FormatHelper.GetDateTimeString(qt, DateFormatModes.Short, false, true, false, false);

                string msgText;
                if (maxLevelReached)
                {
                    msgText = Localizer.Instance.Localize("forms-unitInfo-trainingTimeLimitExceededAlert-maxLevelReached", quantity, fullTrainingTimeStr, qtStr, count);
                }
                else
                {
                    msgText = Localizer.Instance.Localize("forms-unitInfo-trainingTimeLimitExceededAlert", quantity, _targetBuildingType.Name, fullTrainingTimeStr, qtStr, count);
                }

                AppViewModel.Dialogs.OpenMessageBox(
                    msgText,
                    DialogResult.Ok | DialogResult.Cancel,
                    true,
                    result =>
                    {
                        if (result == DialogResult.Ok)
                        {
                            // Builds a new order for the reduced count, not the quantity
                            // originally requested.
                            ExecuteCommand(SceneObjectFactory.MakeBuyingTroops(CurrentUnitType, count));
                        }
                    }
                );
            }
        }

        /// <summary>
        /// When the command starts, the unit shop form opens on its Queue tab.
        /// </summary>
        static void ExecuteCommand(SceneObject so)
        {
            var buyCmd = new BuyTroopsCmd(so);
            buyCmd
                .IfStarting(cmd => AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopBaseContext.State(UnitShopBaseContext.Tab.Queue)))
                .Execute();
        }
    }
}

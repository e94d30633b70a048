/*
 * Drives one troop row of the troop sending form. Set loads the troop type, available count, lock
 * flag and owner type, builds the per-troop antigen text and power label, and on refresh keeps the
 * current selection. The chosen count lives in a slider and a numeric input, linked by handlers
 * that are attached only while the context is enabled. Each new whole count recomputes antigen,
 * attack, defense, recon, speed and the power label, then raises the change events. Selections
 * made through the Select and Unselect methods are marked manual, which suppresses the plain count
 * event for that one change. RestictMaxToopsAmount separately caps the count an antigen budget
 * allows and can lock the row.
 */
using System;

using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;

using JetBrains.Annotations;

using UnityEngine;

using System.Globalization;

namespace Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem
{
    public class SendTroopItem : SimpleContext
    {
        public readonly BoolProperty TroopsHeaderVisibility = new BoolProperty();
        public readonly BoolProperty GroupTitleVisibility = new BoolProperty();
        public readonly BoolProperty StrikeVisibility = new BoolProperty();
        public readonly BoolProperty IsEmpty = new BoolProperty();
        public readonly StringProperty TroopsHeaderText = new StringProperty();
        public readonly StringProperty GropTitleText = new StringProperty();
        public readonly StringProperty EmptyText = new StringProperty();
        public readonly StringProperty Power = new StringProperty();
        public readonly IntProperty MinCount = new IntProperty();
        public readonly IntProperty FringeCount = new IntProperty();
        public readonly IntProperty Count = new IntProperty();
        public readonly IntProperty CustomCount = new IntProperty();
        public readonly IntProperty GroupIconId = new IntProperty();
        public readonly DoubleProperty SelectedTroopsAntigen = new DoubleProperty();
        public readonly StringProperty SingleTroopAntigen = new StringProperty();
        public readonly DoubleProperty TroopSpeed = new DoubleProperty();
        public readonly DoubleProperty TroopAttack = new DoubleProperty();
        public readonly DoubleProperty TroopDefense = new DoubleProperty();
        public readonly DoubleProperty TroopIntelligence = new DoubleProperty();

        public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
        public readonly IntProperty InputSelectorValue = new IntProperty();
        public readonly BoolProperty IsLocked = new BoolProperty();

        private int _prevQuantity;
        private SceneObjectType _sceneObjectType;
        private double _speed;
        private int _maxCount;
        /// <summary>
        /// Set by the caller; when true the row stays locked and RestictMaxToopsAmount leaves
        /// IsLocked alone.
        /// </summary>
        private bool _isUnavailableForMutation;
        private TroopsOwnerType _troopsOwnerType;
        // флаг, который пробрасывается в ограничитель необходимого количества войск
        // убирает анимации, перепрокладку пути, если выбрано вручную
        // если выбрано скроллом, то будет False
        private bool _isManualSelection;

        [Property("OnSelectedCountChange")]
        [ActionDocs(ActionDocsPage.MappingContexts, "Event", "Invoke when count of troops is changed by user", "")]
        public event Action<UserReadContext> OnSelectedCountChange;

        [Property("OnSelectedCountChangeWithId")]
        [ActionDocs(ActionDocsPage.MappingContexts, "Event", "Invoke when count of troops is changed by user", "")]
        public event Action<UserReadContext, int> OnSelectedCountChangeWithId;

        [Property("OnSupportGroupChange")]
        [ActionDocs(ActionDocsPage.MappingContexts, "Event", "Invoke when support group of troops is changed by user", "")]
        public event Action OnSupportGroupChange;

        public bool EntirelySelected
        {
            get
            {
                // A nonzero selection is required, so a row with zero troops and zero selected
                // does not count as entirely selected.
                return InputSelectorValue != null && Count != null && InputSelectorValue.Value != 0 && InputSelectorValue.Value == Count.Value;
            }
        }

        public int SpareCountForSelection
        {
            get
            {
                if (InputSelectorValue == null || Count == null)
                    return 0;

                // Troops still left unselected, never negative: Count 10 with 7 selected gives 3.
                var spareCount = Count - InputSelectorValue;
                return spareCount <= 0 ? 0 : spareCount;
            }
        }

        public void Set(UserReadContext user, SceneObjectType sceneObjectType, long count, bool isUnavailableForMutation, bool isRefresh, TroopsOwnerType ownerType)
        {
            if (sceneObjectType == null)
                return;

            _sceneObjectType = sceneObjectType;
            _maxCount = (int)count;
            _isUnavailableForMutation = isUnavailableForMutation;
            IsLocked.Set(_isUnavailableForMutation);
            _troopsOwnerType = ownerType;
            Count.Set(_maxCount);
            FringeCount.Set(_maxCount);
            MinCount.Set(0);

            // A refresh keeps the slider where the user left it; a first load starts from zero.
            if (!isRefresh)
                SliderSelectorValue.Set(0);

            _speed = user.Troops.GetPureSpeed(_sceneObjectType);

            // Compares the level 1 base antigen with the user's current per-troop value, both as
            // absolute whole numbers.
            int antigenValue = Math.Abs((int)_sceneObjectType.TroopsInfo.GetLevelInfo(1).Antigen);
            int currAntigenValue = Math.Abs((int)TroopsParametersHelper.GetSingleTroopAntigen(user, _sceneObjectType.Id));
            int extraAntigenValue = antigenValue - currAntigenValue;

            // When the base is higher, the reduction is shown: base 10 and current 7 give "7 (10 -
            // 3)"; otherwise only the current value appears, e.g. "7".
            var valueStr = extraAntigenValue <= 0 ?
                currAntigenValue.ToString(CultureInfo.InvariantCulture) :
                string.Format("{0} ({1} - {2})", currAntigenValue, antigenValue, extraAntigenValue);

            SingleTroopAntigen.Set(valueStr);

            if(isRefresh)
            {
                // Detaching before attaching keeps each handler subscribed once, however often
                // refresh runs.
                OnDisabled();
                OnEnabled(); // timer-ов нет, просто перселекчу
            }

            // This label uses the slider value truncated to int, not the rounded value that
            // ChangeSelectedValue uses.
            Power.Set(GetPowerInfo(user, (int)SliderSelectorValue.Value));
        }

        protected override void OnEnabled()
        {
            InputSelectorValue.OnChange += SelectionInputChanged;
            SliderSelectorValue.OnChange += ChangeSelectedValue;
        }

        protected override void OnDisabled()
        {
            InputSelectorValue.OnChange -= SelectionInputChanged;
            SliderSelectorValue.OnChange -= ChangeSelectedValue;
        }

        /// <summary>
        /// Picks the label key by troop kind and appends per-troop power times count, rounded;
        /// kinds other than attacking, defensive and recon give an empty string. Example: a power
        /// of 1.5 for 3 troops is 4.5, which Math.Round turns into 4.
        /// </summary>
        private string GetPowerInfo(UserReadContext user, int count)
        {
            string name;

            switch (_sceneObjectType.TroopsInfo.KindId)
            {
                case TroopsKindId.Attacking:
                    name = "forms-unitInfo-attackLabel";
                    break;
                case TroopsKindId.Defensive:
                    name = "forms-unitInfo-defenseLabel";
                    break;
                case TroopsKindId.Recon:
                    name = "forms-unitInfo-reconLabel";
                    break;
                default:
                    return string.Empty;
            }

            var power = TroopsHelper.GetPower(user, _sceneObjectType, _sceneObjectType.TroopsInfo.KindId, _troopsOwnerType);
            return string.Format("{0} {1}", Model.Base.Common.Localization.Localizer.Instance.Localize(name), Math.Round(count * power));
        }

        public void SetGroupTitle(bool groupTitleVisibility, string text, bool strikeVisibility, TroopsGroupId groupId)
        {
            GroupTitleVisibility.Set(groupTitleVisibility);
            // When the title is hidden, the previous text and icon are kept.
            if (!groupTitleVisibility)
                return;

            GropTitleText.SetLocalizedValue(text);
            GroupIconId.Set((int)TroopsHelper.GetTroopsGroupIconId(groupId));
        }

        public void SetStrikeVisibility(bool val)
        {
            StrikeVisibility.Set(val);
        }

        [UsedImplicitly]
        public void SetHeader(bool headerVisibility, string text)
        {
            TroopsHeaderVisibility.Set(headerVisibility);
            TroopsHeaderText.Set(text);
        }

        [UsedImplicitly]
        public void SetEmpty(bool isEmpty, string text)
        {
            IsEmpty.Set(isEmpty);
            EmptyText.Set(text);
        }

        public void SetSelectorValueManualy(int val)
        {
            // The manual flag is raised only when the whole part of the slider actually changes.
            // Repeating the current value therefore cannot leave the flag pending, where it would
            // suppress a later scroll change.
            if ((int) SliderSelectorValue.Value != val)
                _isManualSelection = true;
            SliderSelectorValue.Set(val);
        }

        protected void SelectionInputChanged()
        {
            SliderSelectorValue.Set(InputSelectorValue.Value);
        }

        protected void ChangeSelectedValue()
        {
            // Selection changes that arrive before Set has stored a type are ignored.
            if (_sceneObjectType == null)
                return;

            // Banker's rounding turns 2.6 into 3 and 2.5 into 2; the input is then written with
            // that whole number.
            var valueToTransform = (int) Math.Round(SliderSelectorValue.Value);
            InputSelectorValue.Set(valueToTransform);

            // Repeating the last handled count stops here, so recalculation and events run once
            // per actual change.
            if (valueToTransform == _prevQuantity)
                return;

            _prevQuantity = valueToTransform;

            // Raised before the figures are recomputed, so its handlers still see the previous
            // attack, antigen and power values.
            if (OnSupportGroupChange != null)
                OnSupportGroupChange();
            
            // One user read context is shared by the recalculation, both events and the power
            // label.
            using (var userContext = Model.Base.AppModel.ReadUserOrUseCurrent())
            {
                CalculateAntigenInfo(userContext);
                CalculateTroopInfo(userContext);

                // A manual selection skips this event, while the id event below still fires for
                // every change.
                if (OnSelectedCountChange != null && !_isManualSelection)
                    OnSelectedCountChange(userContext);

                if (OnSelectedCountChangeWithId != null)
                    OnSelectedCountChangeWithId(userContext, _sceneObjectType.Id);

                // Cleared only after the events, so the flag covers exactly the one change it was
                // raised for.
                if (_isManualSelection)
                    _isManualSelection = false;

                Power.Set(GetPowerInfo(userContext, valueToTransform));
            }
        }

        public void CalculateTroopInfo(UserReadContext user)
        {
            // Each figure is the per-troop power of that kind times the selected count; speed does
            // not scale and is zero when nothing is selected.
            TroopAttack.Set(TroopsHelper.GetPower(user, _sceneObjectType, TroopsKindId.Attacking, _troopsOwnerType) * InputSelectorValue.Value);
            TroopDefense.Set(TroopsHelper.GetPower(user, _sceneObjectType, TroopsKindId.Defensive, _troopsOwnerType) * InputSelectorValue.Value);
            TroopIntelligence.Set(TroopsHelper.GetPower(user, _sceneObjectType, TroopsKindId.Recon, _troopsOwnerType) * InputSelectorValue.Value);
            TroopSpeed.Set(InputSelectorValue.Value != 0 ? _speed : 0);
        }

        public void CalculateAntigenInfo(UserReadContext user)
        {
            // The helper receives the count and returns the antigen for the whole selection, shown
            // as an absolute whole number.
            int singleTroopAntigenAbs = Mathf.Abs((int)TroopsParametersHelper.GetSingleTroopAntigen(user, _sceneObjectType.Id, InputSelectorValue.Value));
            SelectedTroopsAntigen.Set(singleTroopAntigenAbs);
        }

        public void SelectCustomTroopsAmount(int amount)
        {
            // Values above the available count are cut to it: 15 requested with 10 available
            // selects 10.
            SetSelectorValueManualy(amount <= _maxCount ? amount : _maxCount);
        }

        [UsedImplicitly]
        public void UnselectMaxTroopsAmount()
        {
            if (_sceneObjectType == null)
                return;

            SetSelectorValueManualy(0);
        }

        [UsedImplicitly]
        public void RestictMaxToopsAmount(UserReadContext user, double maxAntigen)
        {
            if (_sceneObjectType == null)
                return;

            var fixedAntigen = TroopsParametersHelper.GetSingleTroopAntigen(user, _sceneObjectType.Id);
            // The antigen of troops already selected is added back to the budget below, so they do
            // not count against it: a budget of 20 with selected troops costing 6 becomes 26.
            var curValue = InputSelectorValue.Value;

            // если в группе уже войска есть - добавим их кол-во к доступному антигену
            if (curValue > 0)
                maxAntigen += Mathf.Abs((float)TroopsParametersHelper.GetSingleTroopAntigen(user, _sceneObjectType.Id, curValue));

            // Asks how many of Count fit into the budget at the fixed per-troop antigen; a null
            // answer leaves CustomCount and the lock unchanged.
            long? minCount = TroopsFilterHelper.GetAvailableForMutationTroopsAmount(fixedAntigen, maxAntigen, Count);

            if (minCount == null)
                return;

            CustomCount.Set((int)minCount.Value);
            // A zero allowance locks the row and a nonzero one unlocks it, but only when the
            // mutation flag has not already locked it.
            if (!_isUnavailableForMutation)
                IsLocked.Set(minCount.Value == 0);
        }

        [UsedImplicitly]
        public void SelectMaxTroopsAmount()
        {
            if (_sceneObjectType == null)
                return;

            // Count holds the available total stored by Set, so this selects every troop.
            SetSelectorValueManualy(Count.Value);
        }

        [UsedImplicitly]
        public void IncreaseSelectedQuantity()
        {
            var value = SliderSelectorValue.Value;

            // Steps the slider, so the change passes through the same rounding, recalculation and
            // events as a drag and is not marked manual.
            if (value >= _maxCount)
                return;

            SliderSelectorValue.Set(value += 1);
        }

        [UsedImplicitly]
        public void DecreaseSelectedQuantity()
        {
            var value = SliderSelectorValue.Value;

            if (_maxCount == 0 || value <= 0)
                return;

            SliderSelectorValue.Set(value -= 1);
        }
    }
}

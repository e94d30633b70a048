/*
 * Backs one troop row in a selection form. Set loads a troop type and its available total, and the
 * user then picks a count with a slider or a numeric input that are kept in step with each other.
 * Handlers link the two selector properties only while the context is enabled: typed input is
 * copied to the slider, and slider moves are rounded and written back to the input. Each new whole
 * count recomputes attack, defense, speed and antigen for the selection and raises the count and
 * support group events. Set must run before any selection, because the handlers read the stored
 * type.
 */
using System;

using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;

using JetBrains.Annotations;

using UnityEngine;

namespace Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem
{
    public class RegularTroopItemContext : SimpleContext
    {
        public readonly IntProperty MinCount = new IntProperty();
        public readonly IntProperty FringeCount = new IntProperty();
        public readonly IntProperty Count = new IntProperty();
        public readonly DoubleProperty SelectedTroopsAntigen = new DoubleProperty();
        public readonly DoubleProperty SingleTroopAntigen = new DoubleProperty();
        public readonly DoubleProperty TroopSpeed = new DoubleProperty();
        public readonly DoubleProperty TroopAttack = new DoubleProperty();
        public readonly DoubleProperty TroopDefense = new DoubleProperty();

        public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
        public readonly IntProperty InputSelectorValue = new IntProperty();

        /// <summary>
        /// Last whole count that was acted on; a repeat of it is ignored, so recalculation and
        /// events run once per actual change.
        /// </summary>
        private int _prevQuantity;
        private SceneObjectType _sceneObjectType;
        private double _speed;
        private int _maxCount;

        [Property("OnSelectedCountChange")]
        [ActionDocs(ActionDocsPage.MappingContexts, "Event", "Invoke when count of troops is changed by user", "")]
        public event Action<int> OnSelectedCountChange;

        [Property("OnSupportGroupChange")]
        [ActionDocs(ActionDocsPage.MappingContexts, "Event", "Invoke when support group of troops is changed by user", "")]
        public event Action OnSupportGroupChange;

        public void Set(SceneObjectType sceneObjectType, TroopsCount count)
        {
            if (sceneObjectType == null)
                return;
            
            _sceneObjectType = sceneObjectType;
            // A missing total counts as zero, which also makes zero the upper bound for the clamp
            // and step methods.
            _maxCount = (int)(!count.TotalCount.HasValue ? 0 : count.TotalCount.Value);
            Count.Set(_maxCount);
            FringeCount.Set(_maxCount);
            MinCount.Set(0);
            
            SliderSelectorValue.Set(0);

            _speed = _sceneObjectType.TroopsInfo.LevelInfos[0].Speed;

            var singleTroopAntigen = _sceneObjectType.TroopsInfo.GetLevelInfo(1).Antigen;
            // The cast to int drops any fraction before the sign is removed, so a per-troop
            // antigen of -2.7 is shown as 2.
            SingleTroopAntigen.Set(Mathf.Abs((int)singleTroopAntigen));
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

        protected void SelectionInputChanged()
        {
            SliderSelectorValue.Set(InputSelectorValue.Value);
        }

        protected void ChangeSelectedValue()
        {
            // Math.Round uses banker's rounding, so a slider at 2.6 selects 3 but one at 2.5
            // selects 2; the input always receives the whole number.
            var valueToTransform = (int) Math.Round(SliderSelectorValue.Value);
            InputSelectorValue.Set(valueToTransform);

            if (valueToTransform == _prevQuantity)
                return;

            _prevQuantity = valueToTransform;

            CalculateTroopInfo();
            CalculateAntigenInfo();

            if (OnSelectedCountChange != null)
                OnSelectedCountChange(_sceneObjectType.Id);

            if (OnSupportGroupChange != null)
                OnSupportGroupChange();
        }

        public void CalculateTroopInfo()
        {
            using (var userContext = Model.Base.AppModel.ReadUserOrUseCurrent())
            {
                TroopAttack.Set(userContext.Troops.GetAttackPower(_sceneObjectType) * InputSelectorValue.Value);
                TroopDefense.Set(userContext.Troops.GetDefenderPower(_sceneObjectType) * InputSelectorValue.Value);
                // Attack and defense scale with the count, while speed is the single stored value
                // and is shown only when at least one troop is selected.
                TroopSpeed.Set(InputSelectorValue.Value != 0 ? _speed : 0);
            }
        }

        public void CalculateAntigenInfo()
        {
            var singleTroopAntigenAbs = Mathf.Abs((int)_sceneObjectType
                .TroopsInfo.GetLevelInfo(1).Antigen);

            // Example: a level 1 antigen of -3.4 truncates to 3, so selecting 5 troops shows 15.
            SelectedTroopsAntigen.Set(singleTroopAntigenAbs * InputSelectorValue.Value);
        }

        [UsedImplicitly]
        public void SelectCustomTroopsAmount(int amount)
        {
            // Only the upper bound is enforced: asking for 15 with 10 available selects 10.
            InputSelectorValue.Set(amount <= _maxCount ? amount : _maxCount);
        }

        [UsedImplicitly]
        public void SelectTroopsAmount(int val)
        {
            InputSelectorValue.Set(val <= _maxCount ? val : _maxCount);
        }

        [UsedImplicitly]
        public void UnselectMaxTroopsAmount()
        {
            // Raises the count event itself, in addition to anything the input change triggers.
            InputSelectorValue.Set(0);
            if (OnSelectedCountChange != null)
                OnSelectedCountChange(_sceneObjectType.Id);
        }

        [UsedImplicitly]
        public void IncreaseSelectedQuantity()
        {
            var value = SliderSelectorValue.Value;
            if (value >= _maxCount)
                return;
            
            // Steps the slider rather than the input, so the change goes through the same rounding
            // and recalculation as a drag.
            SliderSelectorValue.Set(value += 1);
        }

        [UsedImplicitly]
        public void DecreaseSelectedQuantity()
        {
            var value = SliderSelectorValue.Value;
            // An empty stock or a value already at zero blocks the step down.
            if (_maxCount == 0 || value <= 0)
                return;
            
            SliderSelectorValue.Set(value -= 1);
        }
    }
}

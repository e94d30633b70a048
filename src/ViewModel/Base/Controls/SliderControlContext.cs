/*
 * Keeps a quantity slider and its numeric input in step and bounds them by how many units the user
 * can pay for. Set stores the price and selection kind, and when given a user it also computes the
 * range. Subscribe links the input and slider properties, so editing either updates the other and
 * reports the rounded value through OnSelectedValueChanged. The increase and decrease methods move
 * the slider by one within the computed bounds.
 */
namespace Assets.ViewModel.Base.Controls
{
    using System;

    using Assets.Model.Base.Gameplay;
    using Assets.Model.Base.Gameplay.Common;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Forms.UnitInfo;

    public class SliderControlContext : RefreshableContext
    {
        #region Fields and Properties

        public Action<int> OnSelectedValueChanged;

        public readonly IntProperty InputSelectorValue = new IntProperty();

        public readonly IntProperty MaxQuantity = new IntProperty();

        public readonly IntProperty MinQuantity = new IntProperty();

        public readonly IntProperty MinQuantityLabel = new IntProperty();

        public readonly IntProperty SliderStopValue = new IntProperty();

        public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();

        private Resources _price;

        private SliderSelectableType _sliderSelectableType;

        #endregion
        /// <summary>
        /// The price is stored before the range is computed because SetAvailableQuantity does
        /// nothing while the price is null.
        /// </summary>
        public void Set(UserReadContext user, Resources price, SliderSelectableType sliderSelectableType)
        {
            _price = price;
            _sliderSelectableType = sliderSelectableType;

            this.SetAvailableQuantity(user);
        }
        /// <summary>
        /// Stores the price and kind without touching the range; the bounds stay as they were until
        /// Reset or the user overload runs.
        /// </summary>
        public void Set(Resources price, SliderSelectableType sliderSelectableType)
        {
            _price = price;
            _sliderSelectableType = sliderSelectableType;
        }
        /// <summary>
        /// Input changes are copied into the slider, and slider changes write the rounded value
        /// back into the input, so either control can drive the selection.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            this.InputSelectorValue.OnChange += this.SelectionInputChanged;
            this.SliderSelectorValue.OnChange += this.ChangeSelectedValue;
            this.MaxQuantity.OnChange += this.OnMaxQuantityChanged;
            this.SliderStopValue.OnChange += this.OnStopValueChanged;
        }

        /// <summary>
        /// Zeroes the input first, which reaches the slider once subscribed, then recomputes the
        /// bounds.
        /// </summary>
        public void Reset(UserReadContext user)
        {
            this.InputSelectorValue.Set(0);
            this.SetAvailableQuantity(user);
        }

        public void DecreaseSelectedQuantity()
        {
            this.DecreaseValue();
        }

        public void IncreaseSelectedQuantity()
        {
            this.IncreaseValue();
        }

        private void OnStopValueChanged() {}

        private void OnMaxQuantityChanged()
        {
            this.ZeroBorderReachCheck(this.MaxQuantity.Value);
        }

        private void SetAvailableQuantity(UserReadContext user)
        {
            if (_price == null) return;
            int quantity = GetAvailableQuantity(user);
            // With 0 or 1 affordable units the minimum drops to 0. For example, 1 affordable unit
            // gives a range of 0 to 1, while 4 gives 1 to 4.
            bool onlyBasicUnit = quantity == 0 || quantity == 1;
            this.MinQuantity.Set(onlyBasicUnit ? 0 : 1);
            this.MinQuantityLabel.Set(onlyBasicUnit ? 0 : 1);
            this.MaxQuantity.Set(quantity);
        }

        private int GetAvailableQuantity(UserReadContext user)
        {
            // Construction blocks use a separate helper that also receives the user; every other
            // kind uses the general helper with the raw resources and price.
            return _sliderSelectableType != SliderSelectableType.ConstructionBlock 
                ? UnitBuyingQuantityHelper.CaltulateAvalaibelQuantity(user.Resources.Raw, _price)
                : UnitBuyingQuantityHelper.CaltulateAvalaibelConstructionBlocksQuantity(user, user.Resources.Raw, _price);
        }
        #region Private Methods and Operators

        /// <summary>
        /// Only a maximum of zero forces the input back to zero; a lower non-zero maximum leaves a
        /// larger current value in place.
        /// </summary>
        private void ZeroBorderReachCheck(int value)
        {
            if (value != 0)
            {
                return;
            }

            this.InputSelectorValue.Set(0);
        }

        private void SelectionInputChanged()
        {
            this.SliderSelectorValue.Set(this.InputSelectorValue.Value);
        }

        private void ChangeSelectedValue()
        {
            // Rounds the slider position to whole units: 2.6 becomes 3, and 2.5 becomes 2 because
            // Math.Round rounds halves to even.
            int roundedValue = (int)Math.Round(this.SliderSelectorValue.Value);
            this.InputSelectorValue.Set(roundedValue);
            if (this.OnSelectedValueChanged != null)
            {
                this.OnSelectedValueChanged(this.InputSelectorValue.Value);
            }
        }

        private void IncreaseValue()
        {
            double roundedValue = Math.Round(this.SliderSelectorValue.Value);
            if (roundedValue >= this.MaxQuantity.Value)
            {
                return;
            }

            this.SliderSelectorValue.Set(++roundedValue);
        }

        private void DecreaseValue()
        {
            var roundedValue = (int)Math.Round(this.SliderSelectorValue.Value);
            // Besides the minimum check, a maximum of 0 or 1 blocks decreasing entirely.
            if (roundedValue <= this.MinQuantity.Value || this.MaxQuantity.Value == 0 || this.MaxQuantity.Value == 1)
            {
                return;
            }

            this.SliderSelectorValue.Set(--roundedValue);
        }

        #endregion
    }
}

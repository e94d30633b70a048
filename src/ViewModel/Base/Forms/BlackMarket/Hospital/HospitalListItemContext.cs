/*
 * Backs one row of the hospital resurrection list. It holds the unit's display data, a quantity
 * chosen through a linked slider and numeric input, and the prices for that quantity. Set fills
 * the row from a troop id and the count available. While the context is enabled, input and slider
 * changes feed each other, recompute prices and report the chosen count to whoever subscribed to
 * SelectedQuantityChanged. IncreaseValue and DecreaseValue step the slider inside the row's
 * bounds.
 */
namespace Assets.ViewModel.Base.Forms.BlackMarket.Hospital {
    using System;

    using Assets.Model.Base;
    using Assets.Model.Base.Common.Localization;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.Model.Base.Gameplay.Troops;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Misc;
    using Assets.ViewModel.Base.Controls;
    using Assets.ViewModel.Base.Forms.UnitInfo;

    public class HospitalListItemContext : SimpleContext {
        public readonly BoolProperty IsFirstElement = new BoolProperty();
        public readonly BoolProperty IsFree = new BoolProperty();
        public readonly BoolProperty IsStrategist = new BoolProperty();
        public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
        public readonly StringProperty FirstBlockTitle = new StringProperty();
        public readonly StringProperty UnitTitle = new StringProperty();
        public readonly StringProperty TotalPrice = new StringProperty();
        public readonly StringProperty RealPrice = new StringProperty();
        public readonly StringProperty Percent = new StringProperty();
        public readonly StringProperty OldPrice = new StringProperty();
        public readonly IntProperty CurrentId = new IntProperty();
        public readonly IntProperty MaxUnitQuantity = new IntProperty();
        public readonly IntProperty MinUnitQuantity = new IntProperty();
        public readonly IntProperty InputSelectorValue = new IntProperty();
        public readonly IntProperty KindId = new IntProperty();
        public readonly IntProperty TroopCategoryId = new IntProperty();
        public readonly Property<SceneObjectType> UnitType = new Property<SceneObjectType>();

        /// <summary>
        /// Raised from ChangeSelectedValue with the unit type id and the rounded count. It is
        /// skipped when no handler is attached or when Set found no object type for the id.
        /// </summary>
        public System.Action<int, HospitalTroopParams> SelectedQuantityChanged;

        /// <summary>
        /// Discounted price for the last quantity passed to SetPriceValues, rounded away from zero.
        /// </summary>
        private double _unitCostWithDiscount;
        private double _unitInitialCost;

        /// <summary>
        /// A price multiplier, not a percentage: Set turns a discount of 20 into 0.8.
        /// </summary>
        private double _discount;

        public HospitalListItemContext() {
        }

        /// <summary>
        /// Fills the row from a pair of troop type id and available count. When StaticData has no
        /// object type for the id, the unit fields keep their previous values. Prices are first
        /// computed for a single unit, because SetPriceValues treats quantity 0 as 1.
        /// </summary>
        public void Set(UserReadContext user, System.Collections.Generic.KeyValuePair<int, long> kvp, bool isFirstElement, bool isFree, double discount, double attackResurrectionPercent = 0, double defResurrectionPercent = 0) {
            _discount = 1 - discount / 100;
            // Per-unit gold price before discount. SetPriceValues below reads it and _discount, so
            // both must be assigned before that call.
            _unitInitialCost = user.Shop.GetResurrectionPrice((TroopsTypeId)kvp.Key).GoldMoney;

            var type = StaticData.GetObjectType(kvp.Key);
            if (type != null) {
                this.UnitType.Set(type);
                this.UnitTitle.Set(type.Name);
                this.KindId.Set((int)type.TroopsInfo.KindId);
                this.IsStrategist.Set(type.TroopsInfo.SupportParameters != null);
                this.TroopCategoryId.Set((int)TroopsItemHelper.GetTroopType(type.Id));
            }

            // Only the first row of a group carries the header text.
            if (isFirstElement) {
                this.FirstBlockTitle.Set(this.GetFirstBlockTitleText(isFree, attackResurrectionPercent, defResurrectionPercent));
            }

            this.IsFirstElement.Set(isFirstElement);
            this.IsFree.Set(isFree);
            // The stored count caps IncreaseValue, and a value of zero blocks DecreaseValue.
            this.MaxUnitQuantity.Set((int)kvp.Value);
            this.Percent.Set(discount);
            this.SetPriceValues();
            this.CurrentId.Set(kvp.Key);
        }

        protected override void OnEnabled() {
            this.InputSelectorValue.OnChange += this.SelectionInputChanged;
            this.SliderSelectorValue.OnChange += this.ChangeSelectedValue;
        }

        /// <summary>
        /// The input is reset to 0 while the handlers are still attached, so the reset can reach
        /// the slider and the quantity callback before they are detached.
        /// </summary>
        protected override void OnDisabled() {
            this.InputSelectorValue.Set(0);
            this.InputSelectorValue.OnChange -= this.SelectionInputChanged;
            this.SliderSelectorValue.OnChange -= this.ChangeSelectedValue;
        }

        public void SelectionInputChanged() {
            this.SliderSelectorValue.Set(this.InputSelectorValue.Value);
        }

        /// <summary>
        /// Slider values are rounded to whole units and copied into the input, so 2.6 becomes 3.
        /// </summary>
        public void ChangeSelectedValue() {
            var value = (int)Math.Round(this.SliderSelectorValue.Value);
            this.InputSelectorValue.Set(value);
            if (this.SelectedQuantityChanged != null && this.UnitType.Value!=null) {
                this.SelectedQuantityChanged(this.UnitType.Value.Id, new HospitalTroopParams {
                    Count = value,
                    Price = _unitCostWithDiscount,
                    Free = IsFree.Value,
                    InitialPrice = _unitInitialCost
                });
            }
            this.SetPriceValues(value);
        }

        /// <summary>
        /// Picks the header text. Free rows show one percentage when the attack and defence
        /// percentages match within double.Epsilon, and both percentages otherwise. Paid rows get
        /// the discount header.
        /// </summary>
        private string GetFirstBlockTitleText(bool isFree, double attackPercent = 0.0, double defPercent = 0.0)
        {
            if (isFree)
            {
                var isEqualAttackAndDef = Math.Abs(attackPercent - defPercent) <= double.Epsilon;
                return isEqualAttackAndDef
                           ? Localizer.Instance.Localize("forms-hospitalForm-freeResurrectionForFewPercents", attackPercent)
                           : Localizer.Instance.Localize("forms-hospitalForm-freeRes-forDifferentAttackAndDef", attackPercent, defPercent);
            }

            return Localizer.Instance.Localize("forms-hospitalForm-resurrectionWithDiscount");
        }

        /// <summary>
        /// Quantity 0 is priced as 1. For example, with unit cost 10, quantity 3 and discount 25,
        /// _discount is 0.75. That gives 22.5, which rounds away from zero to 23 for TotalPrice,
        /// while RealPrice is 30.
        /// </summary>
        private void SetPriceValues(int quantity = 0) {
            quantity = quantity != 0 ? quantity : 1;
            _unitCostWithDiscount = Math.Round(_unitInitialCost * quantity * _discount, MidpointRounding.AwayFromZero);
            this.TotalPrice.Set(Math.Round(_unitCostWithDiscount, MidpointRounding.AwayFromZero));
            this.RealPrice.Set(Math.Round(_unitInitialCost * quantity, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// Rounds the slider before comparing, so a fractional value steps from the nearest whole
        /// count. It stops at MaxUnitQuantity.
        /// </summary>
        public void IncreaseValue() {
            double value = Math.Round(this.SliderSelectorValue.Value);
            if (value >= this.MaxUnitQuantity.Value) {
                return;
            }
            this.SliderSelectorValue.Set(++value);
        }

        /// <summary>
        /// Stops at MinUnitQuantity, and does nothing when the row has no units available.
        /// </summary>
        public void DecreaseValue() {
            var value = (int)Math.Round(this.SliderSelectorValue.Value);
            if (value <= this.MinUnitQuantity.Value || this.MaxUnitQuantity.Value == 0) {
                return;
            }
            this.SliderSelectorValue.Set(--value);
        }

        /// <summary>
        /// Opens unit details for this row's type as a non-buying source owned by the player.
        /// </summary>
        public void OnOpenUnitInfo() {
            AppViewModel.Forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(this.UnitType.Value, UnitInfoContext.UnitSource.NonBuyingSource, null, TroopsOwnerType.Own));
        }
    }
}

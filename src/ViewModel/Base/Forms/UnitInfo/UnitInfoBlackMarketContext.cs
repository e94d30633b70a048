/*
 * Runs the black-market variant of the unit buying panel. The per-unit price comes from the user's
 * shop, the limits from static black-market data, and the gold total follows the slider. Refresh
 * loads the price, sets the min and max, puts the slider at 1 and shows the cost. Buying first
 * checks the troops model; if that check fails, the player must accept a consumption alert. Then
 * come the shared confirmation popup, the mini bank check, and a BuyBlackMarketOfferCmd whose
 * start, cancellation or error marks the context dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Troops;

namespace Assets.ViewModel.Base.Forms.UnitInfo
{
    public class UnitInfoBlackMarketContext : UnitInfoBaseContext
    {
        protected override void Refresh(UserReadContext user)
        {
            CurrentUnitCost = user.Shop.GetBlackMarketPrice(CurrentUnitType.Id);
            // A new Resources is built from the price fields, with the seventh argument 0, so that
            // the gold scaling below writes to FullCost rather than CurrentUnitCost.
            FullCost = new Resources(CurrentUnitCost.GoldMoney, CurrentUnitCost.Money, CurrentUnitCost.Uranium, CurrentUnitCost.Titanite, CurrentUnitCost.Biochips, CurrentUnitCost.BlackCrystals, 0);
            // Gold is rounded to a whole amount; for example, 12.6 becomes 13.
            FullCost.GoldMoney = Math.Round(CurrentUnitCost.GoldMoney);
            SetMinMaxUnitsQuantity();
            SliderSelectorValue.Set(1);
            RequiredResources.Set(FullCost);
        }

        public override void CheckAvailableQuantity(UserReadContext user)
        {
            // Only this troop type raises the minimum and its label to 3; every other type keeps
            // the values from SetMinMaxUnitsQuantity.
            if(CurrentUnitType.Id == (int)TroopsTypeId.SpecialForcesInfantryUnit5)
            {
                MinUnitQuantity.Set(3);
                MinUnitQuantityLabel.Set(3);
            }
        }

        private void SetMinMaxUnitsQuantity()
        {
            // Single needs exactly one black-market entry for the unit's type and throws
            // InvalidOperationException otherwise; the data's counts are cast to int.
            MaxUnitQuantity.Set((int)StaticData.Current.BlackMarketData.TroopTypes.Single(t => (int)t.TroopsTypeId == CurrentUnitType.Id).MaxCount);
            MinUnitQuantity.Set((int)StaticData.Current.BlackMarketData.TroopTypes.Single(t => (int)t.TroopsTypeId == CurrentUnitType.Id).MinCount);
            // The label is fixed at 1, while MinUnitQuantity comes from the data.
            MinUnitQuantityLabel.Set(1);
        }

        protected override void ChangeSelectedValue()
        {
            // The slider is rounded before use, so 2.4 becomes 2 units; at 0 the input is cleared
            // but the gold cost keeps its previous value.
            var value = (int)Math.Round(SliderSelectorValue.Value);
            InputSelectorValue.Set(value);
            if(value == 0)
            {
                return;
            }
            // For example, 4.5 gold for each of 3 units gives 13.5, which Math.Round's default
            // to-even rounding turns into 14.
            FullCost.GoldMoney = Math.Round(CurrentUnitCost.GoldMoney * value);

            RequiredResources.Set(FullCost);
        }

        protected override void IncreaseValue()
        {
            var selectedValue = Math.Round(SliderSelectorValue.Value);
            // Compares the rounded slider value, so at the max, or past it, a step does nothing.
            if(selectedValue >= MaxUnitQuantity.Value)
                return;
            SliderSelectorValue.Set(++selectedValue);
        }

        protected override void DecreaseValue()
        {
            var selectedValue = (int)Math.Round(SliderSelectorValue.Value);
            // Stops at the minimum; when the max is 0 or 1 the value can't be stepped down at all.
            if(selectedValue <= MinUnitQuantity.Value || MaxUnitQuantity.Value == 0 || MaxUnitQuantity.Value == 1)
            {
                return;
            }
            SliderSelectorValue.Set(--selectedValue);
        }

        protected override void OnBuy()
        {
            var unitQuantity = InputSelectorValue.Value;
            bool check;
            using(var user = AppModel.ReadUser())
            {
                // The troops model checks the chosen quantity of this type; a false result opens
                // the Ok/Cancel alert whose message is about consumption per hour.
                var checksum = user.Troops.CheckOperationIsSafe(new Dictionary<int, long> { { CurrentUnitType.Id, unitQuantity } });
                check = checksum;
            }
            if(!check)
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

        private void OnCunsumptionExceedDialogResult(DialogResult res)
        {
            // Only Ok goes on to purchase confirmation; Cancel ends the flow.
            if(res == DialogResult.Ok)
            {
                ShowBuyingConfirmationPopup();
            }
        }

        protected override void BuyUnits()
        {
            var currentCost = CurrentUnitCost;
            var unitQuantity = InputSelectorValue.Value;
            // The per-unit price scaled by the chosen quantity is the amount MiniBankHelper checks
            // against the player's resources.
            currentCost.Scale(unitQuantity);

            var success = MiniBankHelper.CheckAndOpen(currentCost);
            // A failed check returns without sending any command.
            if(!success)
                return;

            var cmd = new BuyBlackMarketOfferCmd(CurrentUnitType.Id, unitQuantity);

            // The context is flagged for its next refresh both when the command starts and when it
            // is cancelled or fails.
            cmd
                .IfCancelledOrError(cancelledCmd => MarkAsDirty())
                .IfStarting(cancelledCmd => MarkAsDirty())
                .Execute();
        }
    }
}

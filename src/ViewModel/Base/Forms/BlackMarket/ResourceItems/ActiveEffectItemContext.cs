/*
 * Shows one active or finished timed effect in the black market and offers to prolong it. Set must
 * run first, because it stores the effect that every later call reads. Set then derives the name,
 * description, icon, extra parameter and prolong flag from the effect type, and starts a
 * normalized-time subscription that recomputes the remaining time on each tick. The static helpers
 * each switch on the effect type; for types they do not handle, they log an error and return an
 * empty or default value.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems
{
    public class ActiveEffectItemContext : RefreshableContext, ISettableContext<EffectItem>
    {
        #region Init/Subscribe

        private EffectItem _item;
        
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty LeftTime = new StringProperty();
        public readonly IntProperty EffectTypeIconId = new IntProperty();
        public readonly IntProperty AdditionalParameter = new IntProperty();
        public readonly BoolProperty IsExpired = new BoolProperty();
        public readonly BoolProperty EnableToProlong = new BoolProperty();

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Set(EffectItem effectItem)
        {
            // Every other member reads _item, so ResetTime and the tick handler depend on this
            // assignment having happened.
            _item = effectItem;

            EffectTypeIconId.Set((int) _item.TypeId);
            Name.Set(GetEffectName(_item));
            Description.Set(GetDescription(_item));
            AdditionalParameter.Set(GetAdditionalParameter(_item));
            EnableToProlong.Set(GetIsProlongable(_item));
            
            ResetTime();
            
            // Resubscribes so that the countdown runs against the newly set effect.
            MarkAsDirtyAndResubscribe();
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized(user);
        }
        
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            ResetTime();
        }

        private void ResetTime()
        {
            // An effect with no active state shows zero time left. Otherwise the remaining time is
            // its end time minus the current server time, not the user's normalization time.
            var timeLeft = _item.ActiveState == null ? TimeSpan.Zero : _item.ActiveState.Until - AppModel.ServerTime.UtcNow;

            LeftTime.Set(FormatHelper.GetDateTimeString(timeLeft, DateFormatModes.ThreeValues));
            
            // Expiry is judged only by whether an active state exists, not by the sign of the
            // remaining time.
            IsExpired.Set(_item.ActiveState == null);
        }

        #endregion

        #region Functions

        private static string GetEffectName(EffectItem effectItem)
        {
            var localizator = Localizer.Instance;
            
            switch (effectItem.TypeId)
            {
                case EffectTypeId.UserAutoMoveTroopsBunker: 
                    return localizator.Localize("popup-prolongPopup-autoHide"); 
                    
                case EffectTypeId.UraniumMiningBoost: 
                    return localizator.Localize("forms-blackMarket-items-uraniumTitle");
                    
                case EffectTypeId.TitaniteMiningBoost: 
                    return localizator.Localize("forms-blackMarket-items-titaniteTitle");
                    
                case EffectTypeId.MoneyMiningBoost: 
                    return localizator.Localize("forms-blackMarket-items-moneyTitle");
                    
                case EffectTypeId.MoneyConsumptionReduce: 
                    return localizator.Localize("forms-blackMarket-items-comsumptionBoost");

                case EffectTypeId.UserAttackPowerBonus: 
                    return localizator.Localize("forms-blackMarket-items-userAttackPowerBonus");

                case EffectTypeId.UserDefensePowerBonus: 
                    return localizator.Localize("forms-blackMarket-items-userDefensePowerBonus");
            }
            
            Log.Error("Not processed effect type");

            return String.Empty;
        }

        private static int GetAdditionalParameter(EffectItem effectItem)
        {
            // Power is computed for every type, although only the consumption-reduce branch uses
            // it.
            var power = GetPower(effectItem);

            switch (effectItem.TypeId)
            {
                case EffectTypeId.UserAutoMoveTroopsBunker: 
                case EffectTypeId.UraniumMiningBoost: 
                case EffectTypeId.TitaniteMiningBoost: 
                case EffectTypeId.MoneyMiningBoost:

                    return 0;
                    
                case EffectTypeId.UserAttackPowerBonus: 
                case EffectTypeId.UserDefensePowerBonus:

                    var bonusPercent = 0;

                    // The attack and defense bonus percent is the active power truncated toward
                    // zero, so 15.7 becomes 15. It is 0 when the effect is inactive or has no
                    // power.
                    if (effectItem.ActiveState != null && effectItem.ActiveState.Power.HasValue)
                        bonusPercent = (int) effectItem.ActiveState.Power.Value;

                    return bonusPercent;
                    
                case EffectTypeId.MoneyConsumptionReduce: 
                    
                    // Compares the effect's power with the money consumption value of one static
                    // item, Boost1DayMoneyConsumption50.
                    var blackMarketItem = StaticData.Current.BlackMarketData.GetType((int)BlackMarketItemId.Boost1DayMoneyConsumption50);

                    if (blackMarketItem == null)
                        return 0;

                    // Returns 1 only when the power matches that value within Double.Epsilon,
                    // which amounts to exact equality, and 0 otherwise.
                    return Math.Abs(power - blackMarketItem.ResourceConsumptionData.Resources.Money) < Double.Epsilon ? 1 : 0;
            }
            
            Log.Error("Not processed effect type");

            return 0;
        }

        private static bool GetIsProlongable(EffectItem effectItem)
        {
            switch (effectItem.TypeId)
            {
                case EffectTypeId.UserAutoMoveTroopsBunker:
                {
                    // Auto-hide prolongation depends on user state, which is read through a
                    // context that the using block disposes.
                    using (var user = AppModel.ReadUserOrUseCurrent())
                        return BlackMarketItemHelper.IsAutoHideProlongable(user);
                }

                case EffectTypeId.UserAttackPowerBonus:
                case EffectTypeId.UserDefensePowerBonus:
                case EffectTypeId.UraniumMiningBoost:
                case EffectTypeId.TitaniteMiningBoost:
                case EffectTypeId.MoneyMiningBoost:
                case EffectTypeId.MoneyConsumptionReduce:
                    return true;
            }

            Log.Error("Not processed effect type");

            // Unhandled types still report as prolongable after the error is logged.
            return true;
        }

        private static string GetDescription(EffectItem effectItem)
        {
            switch (effectItem.TypeId)
            {
                case EffectTypeId.UserAutoMoveTroopsBunker:
                    return Localizer.Instance.Localize(
                        "items-blackMarketItem-autoHideItem-description");

                case EffectTypeId.UraniumMiningBoost: 
                case EffectTypeId.TitaniteMiningBoost: 
                case EffectTypeId.MoneyMiningBoost: 
                    
                    // Mining boosts show their raw power as the description, for example "25".
                    return GetPower(effectItem).ToString();
                    
                case EffectTypeId.UserAttackPowerBonus: 
                case EffectTypeId.UserDefensePowerBonus:

                    var lifeTime = String.Empty;
                    
                    // The lifetime string appears only when the effect is active and has a power
                    // value; otherwise the description is empty.
                    if (effectItem.ActiveState != null && effectItem.ActiveState.Power.HasValue)
                        lifeTime = effectItem.ActiveState.LifeTime.ToString();

                    return lifeTime;

                case EffectTypeId.MoneyConsumptionReduce:

                    return Localizer.Instance.Localize("forms-myItems-effects-moneyConsumptionReduce", 
                        GetPower(effectItem));
            }

            Log.Error("Not processed effect type");

            return String.Empty;
        }

        private static double GetPower(EffectItem effectItem)
        {
            var isActiveState = effectItem.ActiveState != null;

            // Takes the power from the active state when there is one and from the finished state
            // otherwise, so an effect with no active state must carry a finished state. A null
            // power becomes 0.
            var power = isActiveState
                ? effectItem.ActiveState.Power
                : effectItem.FinishedState.Power;

            return power ?? 0;
        }

        public void OnProlong()
        {
            // The prolongation popup receives only the effect type, not this item.
            AppViewModel.Popups.Open(PopupType.EffectProlongationPopup,
                new ProlongationPopupContext.State {EffectType = _item.TypeId});
        }

        #endregion
    }
}

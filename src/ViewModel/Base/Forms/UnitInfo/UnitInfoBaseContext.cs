/*
 * Holds the quantity-selection and purchase flow shared by the unit info panels. The numeric input
 * and the slider mirror each other through change handlers hooked up in Initialize. When the max
 * quantity or slider stop value reaches zero, the input drops to 0 and the subclass resets its
 * costs. Subclasses supply pricing, limits and buying through the empty virtual hooks.
 * StartTrainingUnits goes to OnBuy, which can end in ShowBuyingConfirmationPopup: that buys at
 * once when no gold is due, or asks for confirmation first.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.UnitInfo
{
    public class UnitInfoBaseContext : RefreshableContext
    {
        public readonly BoolProperty TrainingTimeLimitExceeded = new BoolProperty();
        public readonly StringProperty QueueTrainingTime = new StringProperty();
        public readonly StringProperty FullTrainingTime = new StringProperty();
        public readonly IntProperty InputSelectorValue = new IntProperty();
        public readonly IntProperty MaxUnitQuantity = new IntProperty();
        public readonly IntProperty MinUnitQuantity = new IntProperty();
        public readonly IntProperty MinUnitQuantityLabel = new IntProperty();
        public readonly IntProperty SliderStopValue = new IntProperty();
        public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
        public readonly ResourcesContext RequiredResources = new ResourcesContext();

        protected SceneObjectType CurrentUnitType;
        /// <summary>
        /// Both costs start all-zero, so ShowBuyingConfirmationPopup sees no gold due if it runs
        /// before a subclass sets real costs.
        /// </summary>
        protected Resources CurrentUnitCost = new Resources(0, 0, 0, 0, 0, 0, 0);
        protected Resources FullCost = new Resources(0, 0, 0, 0, 0, 0, 0);

        public void Set(SceneObjectType sot)
        {
            CurrentUnitType = sot;
        }

        protected override void Initialize(UserReadContext user)
        {
            // Four handlers tie the controls together: input changes push into the slider, slider
            // and stop-value changes go to overridable hooks, and a max of 0 forces the input to
            // 0.
            InputSelectorValue.OnChange += SelectionInputChanged;
            SliderSelectorValue.OnChange += ChangeSelectedValue;
            MaxUnitQuantity.OnChange += OnMaxQuantityChanged;
            SliderStopValue.OnChange += OnStopValueChanged;
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Turns on the normalized refresh path, which RefreshOnNormalized below uses to ask
            // the subclass to recheck available quantity.
            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            CheckAvailableQuantity(user);
        }

        protected virtual void OnStopValueChanged()
        {
        }

        protected void OnMaxQuantityChanged()
        {
            ZeroBorderReachCheck(MaxUnitQuantity.Value);
        }

        /// <summary>
        /// The base version only applies the zero check to the slider stop value;
        /// UnitInfoBlackMarketContext replaces it with rounding and cost updates.
        /// </summary>
        protected virtual void ChangeSelectedValue()
        {
            ZeroBorderReachCheck(SliderStopValue.Value);
        }

        /// <summary>
        /// Only a zero value acts: it clears the input and hands a user read, disposed by the using
        /// block, to the subclass's cost reset.
        /// </summary>
        private void ZeroBorderReachCheck(int value)
        {
            if(value == 0)
            {
                InputSelectorValue.Set(0);
                using(var user = AppModel.ReadUserOrUseCurrent())
                {
                    ResetUnitCostParameters(user);
                }
            }
        }

        protected virtual void ResetUnitCostParameters(UserReadContext user)
        {
        }

        protected void SelectionInputChanged()
        {
            // The input is an int and the slider a double, so input 7 sets the slider to 7.0.
            SliderSelectorValue.Set(InputSelectorValue.Value);
        }

        protected virtual void BuyUnits()
        {
        }

        public virtual void CheckAvailableQuantity(UserReadContext user)
        {
        }

        public void IncreaseSelectedQuantity()
        {
            IncreaseValue();
        }

        protected virtual void IncreaseValue()
        {
        }

        public void DecreaseSelectedQuantity()
        {
            DecreaseValue();
        }

        protected virtual void DecreaseValue()
        {
        }

        public void StartTrainingUnits()
        {
            OnBuy();
        }

        protected virtual void OnBuy()
        {
        }

        protected void ShowBuyingConfirmationPopup()
        {
            // Gold at or below double.Epsilon counts as none due, so BuyUnits runs at once; for
            // example, GoldMoney 0 buys directly, while 12 opens the confirmation popup with
            // FullCost and BuyUnits as its confirm action.
            if(FullCost.GoldMoney <= double.Epsilon)
            {
                BuyUnits();
            }
            else
            {
                AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup, Popups.PurchaseConfirmationContext.State.MakePurchaseConfirmation(FullCost, BuyUnits));
            }
        }
    }
}

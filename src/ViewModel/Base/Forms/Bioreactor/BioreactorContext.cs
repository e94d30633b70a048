/*
 * Drives the bioreactor form, which converts titanite, uranium and gold into biochips. It does
 * this either at once, in an amount picked with a slider and input box, or through a list of timed
 * conversion jobs. Refresh recomputes the allowed range for the immediate conversion from the
 * user's resources and storage limit, and rebuilds the job list with any running job first. The
 * input, the slider and CurrentResourcesCount are linked through OnChange handlers added in
 * Initialize. Every chosen amount goes through CurrentResourcesCount, which rounds it down to the
 * slider step and recomputes the cost shown to the user. Confirming the purchase popup starts job
 * type 100 with the number of whole input units.
 */
using System;
using System.Linq;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.ResourcesConversion;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Math = System.Math;

namespace Assets.ViewModel.Base.Forms.Bioreactor
{
    public class BioreactorContext : FormContext<BioreactorContext>
    {
        /// <summary>
        /// Smallest amount allowed for an immediate conversion, and the amount Increase and
        /// Decrease step by.
        /// </summary>
        protected int MinVal = 1000;
        protected int SliderStep = 1000;
       
        private int _currentResourcesCount;
        protected Resources BiochipCost = new Resources(0, 0, 0, 0, 0, 0, 0);
        private ResourcesConversionJobType _immediateConvertationType;
        public readonly DoubleProperty BiochipsCounterTotal = new DoubleProperty();
        public readonly IntProperty InputSelectorValue = new IntProperty();
        public readonly IntProperty MaxBiochipQuantity = new IntProperty();
        public readonly IntProperty MinBiochipQuantity = new IntProperty();
        public readonly IntProperty MinBiochipQuantityLabel = new IntProperty();
        public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
        public readonly IntProperty ScrollSteps = new IntProperty();
        public readonly ResourcesContext RequiredResources = new ResourcesContext();
        public readonly BoolProperty ShowHelp = new BoolProperty();
        public readonly BoolProperty ReactionIsUnavailable = new BoolProperty();
        public readonly StringProperty Message = new StringProperty();
        public readonly Collection<ConvertationItemContext> Items = new Collection<ConvertationItemContext>();
        /// <summary>
        /// Every write is rounded down to a multiple of SliderStep, and the rounded value becomes
        /// both the titanite cost and the uranium cost. Gold is charged in proportion: with 3000
        /// selected and a unit input of 1000 titanite and 5 gold, GoldMoney becomes 3000 / 1000 * 5
        /// = 15. The input selector is then updated to match.
        /// </summary>
        public int CurrentResourcesCount
        {
            get { return _currentResourcesCount; }
            set
            {
                _currentResourcesCount = GetRealSize(value);
                BiochipCost.Titanite = _currentResourcesCount;
                BiochipCost.Uranium = _currentResourcesCount;
                BiochipCost.GoldMoney = _currentResourcesCount / _immediateConvertationType.InResources.Titanite * _immediateConvertationType.InResources.GoldMoney;
                RequiredResources.Set(BiochipCost);
                InputSelectorValue.Set(_currentResourcesCount);
            }
        }


        public BioreactorContext()
        {

        }

        protected override void Initialize(UserReadContext user)
        {
            // Input edits are copied to the slider, and slider moves are written to
            // CurrentResourcesCount, so both controls end up on the same rounded value.
            InputSelectorValue.OnChange += SelectionInputChanged;
            SliderSelectorValue.OnChange += ChangeSelectedValue;
            TitleText.SetLocalizedValue("forms-bioreactor-headerTitle");
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.ResourcesConversion.ResourcesConversionJobChanged);
        }

        /// <summary>
        /// Each time the form is enabled, the help panel starts hidden.
        /// </summary>
        protected override void OnEnabled()
        {
            ShowHelp.Set(false);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Without conversion static data, the counters and job list keep their earlier values.
            if (StaticData.Current.ResourcesConversionData == null)
            {
                return;
            }
            BiochipsCounterTotal.Set(Math.Floor(user.Resources.Raw.Biochips));
            SetInitDataToImmediateConvertation(user);
            //item context
            var jobsWithDuration = StaticData.Current.ResourcesConversionData.GetJobsWithTime();
            var currentJob = user.ResourcesConversion.CurrentJob;
            if (currentJob != null)
            {
                var list = jobsWithDuration.ToList();
                int inProgressId = currentJob.TypeId;
                // The running job sorts ahead of all others, and the rest go in ascending order of
                // biochip output. Without a running job, the order from GetJobsWithTime is kept.
                list.Sort((ResourcesConversionJobType j1, ResourcesConversionJobType j2) =>
                {
                    if (j1.Id == inProgressId && j2.Id != inProgressId)return -1;
                    if (j2.Id == inProgressId && j1.Id != inProgressId)return 1;
                    return j1.OutResources.Biochips.CompareTo(j2.OutResources.Biochips);
                });
                jobsWithDuration = list;
            }
            CollectionUtils.Set(Items, jobsWithDuration);
        }

        private void SetInitDataToImmediateConvertation(UserReadContext user)
        {
            double biochipsCount = user.Resources.Raw.Biochips;
            double maxCountByWorld = user.Resources.ResourcesLimit.Biochips;
            // Type 100 is the same id that OnConversionConfirmed passes to the conversion command.
            _immediateConvertationType = StaticData.Current.ResourcesConversionData.GetType(100);
            double resourcesInJobs = 0;
            if (user.ResourcesConversion != null && user.ResourcesConversion.CurrentJob != null)
            {
                var jobType = StaticData.Current.ResourcesConversionData.GetType(user.ResourcesConversion.CurrentJob.TypeId);
                resourcesInJobs = jobType.OutResources.Biochips;
            }
            // Free room for biochips is the storage limit minus the biochips held and the output
            // of any running job. With a limit of 50000, 42000 held and a job producing 5000, the
            // room is 3000.
            double maxResult = maxCountByWorld - biochipsCount - resourcesInJobs;
            // If the room is under one MinVal step, the reaction is blocked before
            // CurrentResourcesCount is touched.
            if (maxResult < MinVal)
            {
                ReactionIsUnavailable.Set(true);
                Message.SetLocalizedValue("form-bioreactor-immediateConvertation-OverflowText");
                SetParamsToZero();
                return;
            }
            var currentMinValue = Math.Min(user.Resources.Raw.Titanite, user.Resources.Raw.Uranium);
            // The amount is capped by whichever of titanite and uranium is lower and by the free
            // room, then rounded down by the setter. Titanite 7400, uranium 5200 and room 3000
            // give 3000.
            CurrentResourcesCount = (int) Math.Min(currentMinValue, maxResult);
            // Each resource is checked against a single unit of input for the immediate conversion
            // type, not against the amount just selected.
            if (user.Resources.Raw.Titanite < _immediateConvertationType.InResources.Titanite ||
                user.Resources.Raw.Uranium < _immediateConvertationType.InResources.Uranium ||
                user.Resources.Raw.GoldMoney < _immediateConvertationType.InResources.GoldMoney)
            {
                Message.Set(string.Format(Localizer.Instance.Localize("form-bioreactor-immediateConvertation-notEnoughResources"), _immediateConvertationType.InResources.Titanite, _immediateConvertationType.InResources.Uranium, _immediateConvertationType.InResources.GoldMoney));
                ReactionIsUnavailable.Set(true);
                SetParamsToZero();
                return;
            }
            ReactionIsUnavailable.Set(false);
            MinBiochipQuantity.Set(MinVal);
            MinBiochipQuantityLabel.Set(MinVal);
            MaxBiochipQuantity.Set(CurrentResourcesCount);
            InputSelectorValue.Set(CurrentResourcesCount);
            SliderSelectorValue.Set(CurrentResourcesCount);
            // Number of slider steps, for example 3000 / 1000 = 3.
            ScrollSteps.Set(MaxBiochipQuantity.Value/MinVal);
        }

        private void SetParamsToZero()
        {
            MinBiochipQuantity.Set(0);
            MinBiochipQuantityLabel.Set(0);
            MaxBiochipQuantity.Set(0);
            InputSelectorValue.Set(0);
            SliderSelectorValue.Set(0);
        }

        public void IncreaseSelectedQuantity()
        {
            // The current input value is the base for one MinVal step up. The early return stops
            // the amount from going past the maximum.
            int minValue = InputSelectorValue.Value;
            if (minValue >= MaxBiochipQuantity.Value)return;
            SliderSelectorValue.Set(minValue + MinVal);
            int intSliderVal = (int)Math.Round(SliderSelectorValue.Value);
            if (intSliderVal == 0)return;
            CurrentResourcesCount = intSliderVal;

        }
        public void DecreaseSelectedQuantity()
        {
            int minValue = InputSelectorValue.Value;
            // A zero maximum means the reaction is unavailable. Stepping down from 1000 reaches 0,
            // which the zero check below ignores, so the count stays at 1000.
            if (MaxBiochipQuantity.Value == 0)return;
            SliderSelectorValue.Set(minValue - MinVal);
            int intSliderVal = (int)Math.Round(SliderSelectorValue.Value);
            if (intSliderVal == 0)return;
            CurrentResourcesCount = intSliderVal ;
        }

        protected void SelectionInputChanged()
        {
            SliderSelectorValue.Set(InputSelectorValue.Value);
        }

        protected virtual void ChangeSelectedValue()
        {
            // A slider value that rounds to 0 is ignored, so zeroing the controls in
            // SetParamsToZero does not reset CurrentResourcesCount.
            int intVal = (int)Math.Round(SliderSelectorValue.Value);
            if (intVal == 0)return;
            CurrentResourcesCount = intVal;
        }

        protected int GetRealSize(double value)
        {
            // Rounds toward zero to a multiple of SliderStep: 3750 becomes 3000. Because C#'s %
            // keeps the sign, -1500 becomes -1000.
            return (int)(value - value%SliderStep);
        }

        protected virtual void OnStopValueChanged()
        {

        }

        public void OnHelpClick()
        {
            ShowHelp.Set(!ShowHelp);

        }

        public void OnImmediateGetClick()
        { 
            // The popup is given the current BiochipCost and calls OnConversionConfirmed only if
            // the user confirms.
            AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup,PurchaseConfirmationContext.State.MakeMissingResources(BiochipCost, callback: OnConversionConfirmed));
        }

        private void OnConversionConfirmed()
        {
            // A blocked reaction or an empty selection sends no command.
            if (_currentResourcesCount <= 0 || ReactionIsUnavailable.Value)return;
            // Converts the selected amount into a number of input units, so 3000 with 1000
            // titanite per unit gives 3.
            double count = _currentResourcesCount / _immediateConvertationType.InResources.Titanite;
            new StartResourceConversionJobCmd(100, (int)count).Execute();
        }
    }
}

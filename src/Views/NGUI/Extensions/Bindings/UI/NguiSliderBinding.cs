/*
 * Keeps an NGUI UISlider in step with a bounded numeric value and adds a stop marker and a step
 * count. SetValue writes the stop settings, the steps and the value to the slider. GetValue reads
 * the slider back unless the slider is locked.
 */
using Assets.Views.Base.Common.Bindings.Geometry;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("NGUI/NData/Slider Binding")]
    public class NguiSliderBinding : PollingCustomBoundsNumericBinding
    {
        public bool IsLockable;
        protected UISlider UiSliderReceiver;
        private bool _isLocked;
        public int ExtraSteps;

        protected override void OnAwake()
        {
            base.OnAwake();
            UiSliderReceiver = gameObject.GetComponent<UISlider>();
        }

        protected override double GetValue()
        {
            if (IsLockable && StopValue != 0)
            {
                // When locking is on and StopValue is nonzero, a Max of 0 or 1 locks the slider.
                // The binding then reports Max instead of the slider's position.
                _isLocked = Max == 0 || Max == 1;
                UiSliderReceiver.Locked = _isLocked;
            }

            if (_isLocked && StopValue != 0)
            {
                return Max;
            }

            if (UiSliderReceiver != null)
            {
                return UiSliderReceiver.value;
            }
            return 0;
        }

        protected override void SetValue(double val)
        {
            if (UiSliderReceiver == null)
            {
                return;
            }

            if (StopValue > 1)
            {
                // The stop is placed at StopValue - 1 scaled by 1 / Max. A StopValue of 1 or less
                // puts it at 0.
                UiSliderReceiver.StopPosition = 1 / Max * (StopValue - 1);
            }
            else
            {
                UiSliderReceiver.StopPosition = 0;
            }

            UiSliderReceiver.ExternalStopValue = StopValue;
            // ExtraSteps is added to the bound step count, so Steps 5 with ExtraSteps 2 gives 7.
            UiSliderReceiver.numberOfSteps = Steps + ExtraSteps;
            UiSliderReceiver.value = (float)val;
        }
    }
}

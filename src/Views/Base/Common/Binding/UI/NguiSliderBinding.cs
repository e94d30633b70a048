/*
 * Connects a numeric binding to the UISlider on the same object. GetValue reads the slider's
 * position, or reports Max while the slider is locked. SetValue pushes a stop position, stop
 * value, step count and value into the slider. OnAwake has to run before either method, because
 * both use the cached slider.
 */
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Binding.Geometry;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI
{
    [AddComponentMenu("NGUI/NData/Slider Binding")]
    public class NguiSliderBinding : NguiPollingCustomBoundsNumericBinding
    {
        public bool IsLockable = false;
        protected UISlider UiSliderReceiver;

        private bool _isLocked;
        public int ExtraSteps = 0;

        protected override void OnAwake()
        {
            base.OnAwake();
            UiSliderReceiver = gameObject.GetComponent<UISlider>();
        }

        protected override double GetValue()
        {
            if (IsLockable && StopValue != 0)
            {
                // The slider locks only when Max is exactly 0 or 1. While it is locked and
                // StopValue is nonzero, GetValue returns Max instead of the slider position.
                _isLocked = Max == 0f || Max == 1f;
                UiSliderReceiver.Locked = _isLocked;
            }

            if (_isLocked && StopValue != 0) return Max;
            return UiSliderReceiver != null ? UiSliderReceiver.value : 0;
        }

        protected override void SetValue(double val)
        {
            if (UiSliderReceiver == null) return;

            if (StopValue > 1)
            {
                // Converts the stop value into a fraction of the slider. Example: Max 4 and
                // StopValue 3 give 1/4 * 2 = 0.5.
                UiSliderReceiver.StopPosition = 1.0f / Max * (StopValue - 1);
            }
            else
            {
                UiSliderReceiver.StopPosition = 0;
            }
            UiSliderReceiver.ExternalStopValue = StopValue;
            // ExtraSteps adds to the step count that comes from the base binding.
            UiSliderReceiver.numberOfSteps = Steps + ExtraSteps;
            UiSliderReceiver.value = (float)val;
        }
    }
}

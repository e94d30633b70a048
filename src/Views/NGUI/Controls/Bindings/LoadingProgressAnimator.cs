/*
 * Animates a UISlider toward a bound end value. Each change of the start property makes OnChange
 * set the slider to the smaller of its current position and the new start. Update then advances it
 * every frame by one fifteenth of the remaining gap until it reaches the end value. Only the start
 * property is subscribed, so a change of the end value alone does not restart the motion, though
 * Update reads it each frame while moving.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    public class LoadingProgressAnimator : Binding
    {
        private const float _movingSpeed = 0.001f;

        public BindingPath EndValue;
        public UISlider SliderReceiver;

        private float _speed;
        private float _delta;
        private float _movingValue;
        private Property<float> _startValue;
        private Property<float> _endValue;
        private bool _moveSlider;

        protected void Update()
        {
            if (_moveSlider)
            {
                _movingValue += _speed;
                // Clamped to 1 because a slider value above full has no meaning.
                if (_movingValue > 1.0f)
                {
                    _movingValue = 1.0f;
                }
                SliderReceiver.value = _movingValue;

                // The gap is measured after the step, so the next step is sized from where the
                // slider now is.
                _delta = (float)_endValue - _movingValue;
                if (_delta <= 0)
                {
                    _moveSlider = false;
                }
                else
                {
                    // The steps shrink as the slider approaches: with an end value of 0.9 and a
                    // position of 0.3 the gap is 0.6, so the next step is 0.04. The very first
                    // frame after a change uses the fixed 0.001.
                    _speed = _delta / 15f;
                }
            }
        }
        #region Overrides
        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref EndValue);
        }

        protected override void Bind()
        {
            _startValue = FindProperty<float>(Path);
            _endValue = FindProperty<float>(EndValue);
            if (_startValue != null && _endValue != null)
            {
                // Subscribes only when both properties are found, since Update needs the end
                // value.
                _startValue.OnChange += OnChange;
            }
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _startValue);
        }

        protected override void OnChange()
        {
            // Taking the minimum means a new start below the current position snaps the slider
            // back, while a higher start never makes it jump forward. The motion covers that
            // distance instead.
            var newVal = Math.Min(_movingValue, _startValue);
            SliderReceiver.value = newVal;
            _delta = 0f;
            _movingValue = newVal;
            _speed = _movingSpeed;
            _moveSlider = true;
            base.OnChange();
        }
        #endregion
    }
}

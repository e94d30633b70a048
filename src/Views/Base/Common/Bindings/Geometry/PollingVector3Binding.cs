using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings.Geometry
{
    /// <summary>
    /// Two-way Vector3 binding: a property change is written to the view through SetValue, and the
    /// view is read through GetValue every frame, so a change made there is written back to the
    /// property when it has a setter.
    /// </summary>
    public abstract class PollingVector3Binding : Core.Binding
    {
        /// <summary>
        /// ModelToViewOnly turns the polling off, e.g. for a slider that only shows a value.
        /// </summary>
        public BindingDirection Direction = BindingDirection.TwoWays;
        private readonly Vector3PropertyHelper _helper = new Vector3PropertyHelper();
        private Property _targetProperty;
        private bool _canSet;
        private Vector3 _lastValue;

        protected abstract Vector3 GetValue();

        protected abstract void SetValue(Vector3 value);

        protected override void Unbind()
        {
            Unsubscribe(ref _targetProperty);
        }

        protected override void Bind()
        {
            var property = FindProperty(Path);
            if (property == null || !_helper.UpdateGetter(property))
                return;
            _canSet = _helper.UpdateSetter(property);
            _targetProperty = property;
            _targetProperty.OnChange += OnChange;
        }

        protected override void OnChange()
        {
            if (_targetProperty == null)
                return;

            _lastValue = _helper.GetValue();
            SetValue(_lastValue);
            base.OnChange();
        }

        /// <summary>
        /// The value last written either way is kept, so only a change made in the view goes back.
        /// </summary>
        protected void Update()
        {
            if (_targetProperty == null || !_canSet || !Direction.NeedsViewTracking())
                return;

            var value = GetValue();
            if (value == _lastValue)
                return;

            _lastValue = value;
            _helper.SetValue(value);
        }
    }
}

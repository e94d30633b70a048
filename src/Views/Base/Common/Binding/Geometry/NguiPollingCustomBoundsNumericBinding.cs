using System;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Binding.Core.Helpers;

namespace Assets.Views.Base.Common.Binding.Geometry
{
    /// <summary>
    /// Two-way numeric binding for a 0..1 control (a slider) whose model range is 0..Max, with Max
    /// and an optional StopValue read from their own paths. The property value is passed to
    /// SetValue divided by Max; the control is read through GetValue every frame and a change is
    /// written back multiplied by Max and rounded, e.g. 0.25 with Max 8 gives 2.
    /// </summary>
    public abstract class NguiPollingCustomBoundsNumericBinding : NguiBinding
    {
        /// <summary>
        /// ModelToViewOnly turns the polling off, e.g. for a slider that only shows a value.
        /// </summary>
        public NguiBindingDirection Direction = NguiBindingDirection.TwoWay;
        public BindingPath MaxPath;
        public BindingPath StopValuePath;

        private readonly NumericPropertiesHelper _helper = new NumericPropertiesHelper();
        private readonly NumericPropertiesHelper _maxHelper = new NumericPropertiesHelper();
        private readonly NumericPropertiesHelper _stopHelper = new NumericPropertiesHelper();
        private Property _targetProperty;
        private Property _maxProperty;
        private Property _stopProperty;
        private bool _canSet;
        private double _lastValue;

        protected float Max
        {
            get { return _maxProperty == null ? 0 : (float)_maxHelper.GetValue(); }
        }

        protected int StopValue
        {
            get { return _stopProperty == null ? 0 : (int)_stopHelper.GetValue(); }
        }

        /// <summary>
        /// One step per whole value from 0 to Max, e.g. 11 for Max 10; 0 (no steps) below Max 1.
        /// </summary>
        protected int Steps
        {
            get { return Max >= 1 ? (int)Max + 1 : 0; }
        }

        protected abstract double GetValue();

        protected abstract void SetValue(double val);

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterNotEmptyPath(MaxPath);
            RegisterNotEmptyPath(StopValuePath);
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _targetProperty);
            Unsubscribe(ref _maxProperty);
            Unsubscribe(ref _stopProperty);
        }

        protected override void Bind()
        {
            _maxProperty = Subscribe(MaxPath, _maxHelper);
            _stopProperty = Subscribe(StopValuePath, _stopHelper);
            _targetProperty = Subscribe(Path, _helper);
            _canSet = _targetProperty != null && _helper.UpdateSetter(_targetProperty);
        }

        private Property Subscribe(BindingPath path, NumericPropertiesHelper helper)
        {
            if (path == null || path.Empty)
            {
                return null;
            }
            var property = FindProperty(path);
            if (property == null || !helper.UpdateGetter(property))
            {
                return null;
            }
            property.OnChange += OnChange;
            return property;
        }

        protected override void OnChange()
        {
            if (_targetProperty == null)
            {
                return;
            }
            _lastValue = Max > 0 ? _helper.GetValue() / Max : 0;
            SetValue(_lastValue);
            base.OnChange();
        }

        protected void Update()
        {
            if (_targetProperty == null || !_canSet || !Direction.NeedsViewTracking())
            {
                return;
            }
            var value = GetValue();
            if (Math.Abs(value - _lastValue) < 1e-6)
            {
                return;
            }
            _lastValue = value;
            _helper.SetValue(Math.Round(value * Max));
        }
    }
}

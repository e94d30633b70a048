/*
 * Binds to one property at Path. Bind resolves the property and subscribes to its changes only
 * when the helper can read it as a number. Each change passes the value, as a double, to
 * ApplyNewValue before the base OnChange runs.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Binding.Core.Helpers;

namespace Assets.Views.Base.Common.Binding.Geometry
{
    /// <summary>
    /// Reads a bound numeric, enum or bool property as a double and passes it to a target chosen by
    /// subclasses.
    /// </summary>
    public abstract class NguiNumericBinding : NguiBinding
    {
        private readonly NumericPropertiesHelper _helper = new NumericPropertiesHelper();
        private Property _targetProperty;

        protected abstract void ApplyNewValue(double newValue);

        protected override void Unbind()
        {
            Unsubscribe(ref _targetProperty);
        }

        protected override void Bind()
        {
            var property = FindProperty(Path);
            // A missing or unreadable property leaves _targetProperty null, so OnChange returns
            // without applying anything.
            if (property == null || !_helper.UpdateGetter(property))
            {
                return;
            }
            _targetProperty = property;
            _targetProperty.OnChange += OnChange;
        }

        protected override void OnChange()
        {
            if (_targetProperty == null)
            {
                return;
            }
            ApplyNewValue(_helper.GetValue());
            base.OnChange();
        }
    }
}

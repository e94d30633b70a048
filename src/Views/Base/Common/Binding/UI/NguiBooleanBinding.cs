using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Binding.Core.Helpers;

namespace Assets.Views.Base.Common.Binding.UI
{
    /// <summary>
    /// Reads a bound property as a bool and passes it to a target chosen by subclasses. Numbers and
    /// enums count as true when they are not zero.
    /// </summary>
    public abstract class NguiBooleanBinding : NguiBinding
    {
        private readonly NumericPropertiesHelper _helper = new NumericPropertiesHelper();
        private Property _targetProperty;

        protected abstract void ApplyNewValue(bool newValue);

        protected override void Unbind()
        {
            Unsubscribe(ref _targetProperty);
        }

        protected override void Bind()
        {
            var property = FindProperty(Path);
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
            ApplyNewValue(_helper.GetValue() != 0);
            base.OnChange();
        }
    }
}

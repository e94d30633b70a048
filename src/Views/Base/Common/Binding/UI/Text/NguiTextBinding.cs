/*
 * Binds to one property at Path and, on each change of it, formats the value with the localized
 * Format and writes the string to the view. Bind subscribes only when the text helper can read the
 * property. OnChange passes GetValue's result to ApplyNewValue, then calls the base OnChange.
 */
using Assets.Dependencies.NGUI.Scripts.UI;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Binding.Core.Helpers;
using Assets.Views.Base.Common.Binding.Utils;

namespace Assets.Views.Base.Common.Binding.UI.Text
{
    /// <summary>
    /// Shows a bound property's value, passed through a localized Format, on this object's
    /// UITextAdapter or, without one, its UILabel. Subclasses may send it elsewhere.
    /// </summary>
    public class NguiTextBinding : NguiBinding
    {
        public string Format = "{0}";

        private readonly TextPropertiesHelper _helper = new TextPropertiesHelper();
        private Property _targetProperty;

        protected virtual string LocalizedFormat
        {
            get { return NguiUtils.LocalizeFormat(Format); }
        }

        public string GetValue()
        {
            // With no bound property the format still runs with an empty argument, so the literal
            // text of the format is returned; for example "Level {0}" gives "Level ".
            return string.Format(LocalizedFormat, _targetProperty == null ? string.Empty : _helper.GetValue());
        }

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
            ApplyNewValue(GetValue());
            base.OnChange();
        }

        protected virtual void ApplyNewValue(string newValue)
        {
            // UITextAdapter takes precedence when both components are present; with neither
            // component on this object, the value is dropped.
            var text = GetComponent<UITextAdapter>();
            if (text != null)
            {
                text.text = newValue;
                return;
            }
            var label = GetComponent<UILabel>();
            if (label != null)
            {
                label.text = newValue;
            }
        }
    }
}

/*
 * Presents any bound property as text by calling ToString on its raw value at each read. It writes
 * back only to properties whose nested type is exactly string.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.Views.Base.Common.Binding.Core.Helpers
{
    public class TextPropertiesHelper : PropertiesHelper<string>
    {
        private Func<string> _getter;
        private Action<string> _setter;

        public override bool UpdateGetter(Property p)
        {
            if (p == null)
            {
                _getter = null;
                return false;
            }
            // There is no type check here, so every non-null property gets a getter; a null raw
            // value reads as null, not as an empty string.
            _getter = () =>
            {
                object raw = p.GetRawValue();
                return raw == null ? null : raw.ToString();
            };
            return true;
        }

        public override bool UpdateSetter(Property p)
        {
            // A missing or non-string property leaves _setter null, which makes SetValue a no-op.
            return TryCreateSetter(p, out _setter);
        }

        public override string GetValue()
        {
            return _getter != null ? _getter() : null;
        }

        public override void SetValue(string val)
        {
            if (_setter != null)
            {
                _setter(val);
            }
        }
    }
}

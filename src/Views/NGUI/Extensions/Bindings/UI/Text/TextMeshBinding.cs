/*
 * Shows a bound view-model value as text on the TextMesh of the same object. OnAwake finds the
 * TextMesh and throws if it is missing. Bind resolves Path, builds a TextPropertiesHelper for the
 * property, and subscribes OnChange only if the helper accepts that property. OnChange writes the
 * helper's value through Format.
 */
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using Assets.ViewModel.Base.Common.Contextes.Core;

using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI.Text
{
    public class TextMeshBinding : Binding
    {
        /// <summary>
        /// Composite format that takes the value as argument {0}; for example "x{0}" with the value
        /// 3 shows "x3".
        /// </summary>
        public string Format = "{0}";
        protected TextMesh Target;
        private TextPropertiesHelper _helper;

        private Property _property;

        protected override void OnAwake()
        {
            Target = GetComponent<TextMesh>();
            if (Target == null)
            {
                throw new System.NullReferenceException("Couldn't find TextMesh for binding");
            }
        }

        protected override void Bind()
        {                                                                                
            _property = FindProperty(Path);
            if (_property == null)
            {
                return;
            }

            _helper = new TextPropertiesHelper();

            // If the helper rejects the property, the binding stays unsubscribed and no text is
            // ever written.
            if (!_helper.UpdateGetter(_property))
            {
                return;
            }

            _property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _property);
            _helper = null;
        }

        protected override void OnChange()
        {
            if (Target && _helper != null)
            {
                Target.text = string.Format(Format, _helper.GetValue());
            }
        }
    }
}

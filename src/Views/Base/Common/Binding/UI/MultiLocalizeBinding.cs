/*
 * Shows a localized string on an NGUI label or text component, taking the localization key from
 * Values by the index the inherited multi-value binding selects. If a NguiTextBinding sits on the
 * same object, or Format is longer than a bare placeholder, the key is formatted with that
 * binding's value and then wrapped in the localized Format.
 */
namespace Assets.Views.Base.Common.Binding.UI
{
    using Assets.Dependencies.NGUI.Scripts.UI;
    using Assets.Views.Base.Common.Binding.UI.Text;
    using Assets.Views.Base.Common.Binding.Utils;

    using UnityEngine;

    [AddComponentMenu("Braredex/Bindings/Multi Localize Binding")]
    public class MultiLocalizeBinding : MultiValueBinding<string>
    {
        public string Format = "{0}";

        private UITextAdapter _uiText;

        protected override void Bind()
        {
            base.Bind();
            // A UILabel is preferred, and UIText is looked for only when there is no label. The
            // text is found in Bind, so keys set before Bind are ignored.
            this._uiText = GetComponent<UILabel>();
            if (!this._uiText)
                this._uiText = GetComponent<UIText>();
        }

        protected override void SetNewValue(string key)
        {
            if (!this._uiText)
                return;

            var textBinding = GetComponent<NguiTextBinding>();
            // The default Format "{0}" has length 3, so without a text binding this branch shows
            // the plain translation.
            if (!textBinding && Format.Length <= 3)
            {
                this._uiText.text = Localization.Get(key);
            }
            else
            {
                // Without a text binding, the key is formatted with an empty string.
                var parameter = Localization.Format(key, textBinding ? textBinding.GetValue() : string.Empty);
                this._uiText.text = string.Format(LocalizedFormat, parameter);
            }
        }

        protected virtual string LocalizedFormat
        {
            get
            {
                return NguiUtils.LocalizeFormat(Format);
            }
        }
    }
}

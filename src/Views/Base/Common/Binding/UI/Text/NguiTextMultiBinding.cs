/*
 * Turns the bound values of the base multi-property binding into one string. CreateHelper makes
 * the base read each property as text. OnChange calls the base OnChange first, then formats Values
 * with the localized Format and writes the result to the view.
 */
using Assets.Dependencies.NGUI.Scripts.UI;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Binding.Core.Helpers;
using Assets.Views.Base.Common.Binding.Utils;

namespace Assets.Views.Base.Common.Binding.UI.Text
{
    /// <summary>
    /// Puts several bound values into one localized Format, e.g. "{0}/{1}" with 3 and 5 gives
    /// "3/5", and shows the result on this object's UITextAdapter or, without one, its UILabel.
    /// </summary>
    public class NguiTextMultiBinding : NguiMultiPropertiesBinding<string>
    {
        public string Format = "{0}";

        protected virtual string LocalizedFormat
        {
            get { return NguiUtils.LocalizeFormat(Format); }
        }

        protected override PropertiesHelper<string> CreateHelper()
        {
            return new TextPropertiesHelper();
        }

        protected virtual string GetCurrentValue()
        {
            return Values == null ? string.Empty : string.Format(LocalizedFormat, Values);
        }

        protected override void OnChange()
        {
            base.OnChange();
            // With Values null the view keeps its current text rather than being cleared.
            if (Values == null)
            {
                return;
            }
            var value = GetCurrentValue();
            // As in NguiTextBinding, UITextAdapter is preferred and UILabel is the fallback; with
            // neither component the text is not shown.
            var text = GetComponent<UITextAdapter>();
            if (text != null)
            {
                text.text = value;
                return;
            }
            var label = GetComponent<UILabel>();
            if (label != null)
            {
                label.text = value;
            }
        }
    }
}

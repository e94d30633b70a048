using Assets.Views.Base.Common.Bindings;
using Assets.Views.NGUI.Extensions.UI.Text;

namespace Assets.Views.NGUI.Extensions.Bindings.UI.Text
{
    /// <summary>
    /// Shows the bound text on this object's UIText or, without one, its UILabel.
    /// </summary>
    public class NguiTextBinding : TextBinding
    {
        protected override void ApplyNewValue(string newValue)
        {
            var text = GetComponent<UIText>();
            if (text != null)
            {
                text.text = newValue;
                return;
            }

            var label = GetComponent<UILabel>();
            if (label != null)
                label.text = newValue;
        }
    }
}

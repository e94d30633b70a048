/*
 * Stores the latest bound text instead of showing it on a label. It passes the text to UITooltip
 * when the hover callback asks to show, and clears the tooltip when asked to hide.
 */
using Assets.Views.Base.Common.Binding.UI.Text;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI
{
    [AddComponentMenu("NGUI/NData/Tooltip Binding")]
    public class NguiTooltipBinding : NguiTextBinding
    {
        private string _tooltipText;
        protected void OnTooltip(bool show)
        {
            if (!show)
            {
                UITooltip.Show(null);
                return;
            }
            // A null or empty text shows nothing rather than an empty tooltip.
            if (string.IsNullOrEmpty(_tooltipText)) return;
            UITooltip.Show(_tooltipText);
        }

        protected override void ApplyNewValue(string newValue)
        {
            _tooltipText = newValue;
        }
    }
}

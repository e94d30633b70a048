using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    [AddComponentMenu("Braredex/Bindings/Game/Icon Binding")]
    public class HeroPanelIconBinding : BaseContentIconBinding
    {
        public string Value;

        protected override void OnAwake()
        {
            // With Value "h_", the template becomes "h_{0}" and id 5 gives the sprite "h_5".
            Template = Value + "{0}";
            base.OnAwake();
        }
    }
}

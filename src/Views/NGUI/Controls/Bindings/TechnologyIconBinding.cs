/*
 * Icon binding whose sprite name is "t_" followed by the content id, set as Template before the
 * base OnAwake runs.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    [AddComponentMenu("Braredex/Bindings/Game/Technology Icon Binding")]
    public class TechnologyIconBinding : BaseContentIconBinding
    {
        protected override void OnAwake()
        {
            Template = "t_{0}";
            base.OnAwake();
        }
    }
}

/*
 * Icon binding whose sprite name is "s_" followed by the content id, set as Template before the
 * base OnAwake runs.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    [AddComponentMenu("Braredex/Bindings/Game/Skill Icon Binding")]
    public class SkillIconBinding : BaseContentIconBinding
    {
        protected override void OnAwake()
        {
            Template = "s_{0}";
            base.OnAwake();
        }
    }
}

/*
 * Binds a boolean to Scroll's DisableMove, so a true value makes the scroll view ignore every
 * MoveRelative call.
 */
using Assets.Views.Base.Common.Binding.UI;

namespace Assets.Views.Base.Common.UI
{
    [UnityEngine.AddComponentMenu("Braredex/Scroll View Disbler Move")]
    public class ScrollViewDisablerMove : NguiBooleanBinding
    {
        public ScrollView Scroll;

        protected override void ApplyNewValue(bool newValue)
        {
            Scroll.DisableMove = newValue;
        }
    }
}

/*
 * Switches between exactly two sprite names from a bound bool, replacing the base binding's
 * property lookup with one that accepts only a bool.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    public class MultiSpriteToggleBinding : MultiSpriteBinding
    {
        protected Property<bool> SpriteNameToggle;

        protected override void Bind()
        {
            SpriteNameToggle = this.FindProperty<bool>(Path);
            if (SpriteNameToggle != null)
            {
                SpriteNameToggle.OnChange += OnChange;
            }
        }

        protected override void Unbind()
        {
            this.Unsubscribe(ref SpriteNameToggle);
        }

        protected override void OnChange()
        {
            if (SpriteNameToggle == null || Values == null)
            {
                return;
            }
            if (Values.Count != 2)
            {
                throw new System.InvalidOperationException("Cannot use MultiSpriteToggleBinding with not 2 sprites.");
            }
            // True selects Values[0] and false Values[1], the reverse of the bool-to-index mapping
            // the other bindings here use.
            var value = SpriteNameToggle ? Values[0] : Values[1];
            SetNewValue(value);
            BaseOnChange();
        }
    }
}

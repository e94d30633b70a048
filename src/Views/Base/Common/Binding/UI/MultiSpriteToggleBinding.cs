/*
 * Chooses between exactly two sprite names with a bound bool: true shows Values[0] and false shows
 * Values[1]. Bind replaces the inherited binding and subscribes only the bool property.
 */
namespace Assets.Views.Base.Common.Binding.UI
{
    using System;
    using Assets.ViewModel.Base.Common.Contextes.Core;

    public class MultiSpriteToggleBinding : MultiSpriteBinding
    {
        protected Property<bool> SpriteNameToggle;

        protected override void Bind()
        {
            this.SpriteNameToggle = FindProperty<bool>(this.Path);
            if (this.SpriteNameToggle != null)
               this.SpriteNameToggle.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref this.SpriteNameToggle);
        }

        protected override void OnChange()
        {
            if (this.SpriteNameToggle == null || Values == null)
                return;

            // A list of any other length throws on every change instead of picking an entry.
            if (Values.Count != 2)
                throw new InvalidOperationException("Cannot use MultiSpriteToggleBinding with not 2 sprites.");

            var value = (bool)this.SpriteNameToggle ? Values[0] : Values[1];

            SetNewValue(value);

            BaseOnChange();
        }
    }
}

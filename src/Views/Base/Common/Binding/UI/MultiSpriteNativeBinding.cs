/*
 * Puts the sprite chosen by the inherited multi-value binding onto the SpriteRenderer found on
 * this object in OnAwake, which throws when there is none.
 */
namespace Assets.Views.Base.Common.Binding.UI
{
    using System;

    using UnityEngine;

    // Binding sprite renderer sprite by multiple values
    public class MultiSpriteNativeBinding : MultiValueBinding<Sprite>
    {
        protected SpriteRenderer Target;

        protected override void OnAwake()
        {
            Target = GetComponent<SpriteRenderer>();
            if (!Target)
                throw new InvalidOperationException("MultiSpriteNativeBinding misses SpriteRenderer");
        }

        protected override void SetNewValue(Sprite value)
        {
            Target.sprite = value;
        }
    }
}

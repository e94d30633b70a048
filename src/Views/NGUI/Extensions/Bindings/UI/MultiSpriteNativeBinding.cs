/*
 * Assigns each Sprite value from the MultiValueBinding base to a SpriteRenderer on the same
 * object, and Awake throws if the object has none.
 */
using Assets.Views.Base.Common.Bindings.UI;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    public class MultiSpriteNativeBinding : MultiValueBinding<Sprite>
    {
        protected SpriteRenderer Target;
	
        protected override void OnAwake()
        {
            Target = GetComponent<SpriteRenderer>();

            if (!Target)
            {
                throw new System.InvalidOperationException("MultiSpriteNativeBinding misses SpriteRenderer");
            }
        }

        protected override void SetNewValue(Sprite value)
        {
            // There is no null check here, since OnAwake throws when Target is missing.
            Target.sprite = value;
        }
    }
}

/*
 * Swaps an NGUI sprite's image among the names in SpriteNames, using the index the inherited
 * multi-value binding selects. OnAwake hands SpriteNames to Values and requires a UISprite on the
 * same object.
 */
namespace Assets.Views.Base.Common.Binding.UI
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    // Binding NGUI widget sprite by multiple strings
    [AddComponentMenu("Braredex/Bindings/Multi Sprite Binding")]
    public class MultiSpriteBinding : MultiValueBinding<string>
    {
        public bool PixelPerfect;

        public List<string> SpriteNames;

        protected UISprite SpriteReceiver;

        protected override void OnAwake()
        {
            Values = SpriteNames;

            SpriteReceiver = gameObject.GetComponent<UISprite>();

            if (SpriteReceiver == null)
                throw new NullReferenceException("SpriteReceiver == null");
        }

        protected override void SetNewValue(string value)
        {
            if (SpriteReceiver == null)
                return;

            SpriteReceiver.spriteName = value;
            // With PixelPerfect on, the sprite is resized to the new image's native pixel size
            // after the name changes.
            if (this.PixelPerfect)
                SpriteReceiver.MakePixelPerfect();
            else
                SpriteReceiver.GetAtlasSprite();
        }
    }
}

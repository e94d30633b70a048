/*
 * Sets or clears one flip axis of the UISprite on this object from a bound flag, keeping whatever
 * flip the sprite already has on the other axis. Direction picks the axis, and ApplyNewValue works
 * out the combined flip from the sprite's current one.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI
{
    [AddComponentMenu("Braredex/Bindings/Sprite Flip Binding")]
    class SpriteFlipBinding : NguiBooleanBinding
    {
        public enum FlipDirection
        {
            Horizontally,
            Vertically
        }

        public FlipDirection Direction;

        protected UISprite Sprite;

        protected override void OnAwake()
        {
            // Throws on awake if the sprite is missing, so ApplyNewValue can use it without a
            // check.
            Sprite = gameObject.GetComponent<UISprite>();
            
            if (Sprite == null)
                throw new NullReferenceException("SpriteReceiver == null");
        }


        protected override void ApplyNewValue(bool newValue)
        {
            switch (Sprite.flip)
            {
                case UIBasicSprite.Flip.Nothing:
                    Sprite.flip = Direction == FlipDirection.Horizontally
                        ? (newValue ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing)
                        : (newValue ? UIBasicSprite.Flip.Vertically : UIBasicSprite.Flip.Nothing);
                    break;

                case UIBasicSprite.Flip.Horizontally:
                    // Example: a sprite already flipped horizontally, with Direction set to
                    // Vertically, becomes Both on true and goes back to Horizontally on false.
                    Sprite.flip = Direction == FlipDirection.Horizontally
                        ? (newValue ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing)
                        : (newValue ? UIBasicSprite.Flip.Both : UIBasicSprite.Flip.Horizontally);
                    break;

                case UIBasicSprite.Flip.Vertically:
                    // From a vertical flip, setting the horizontal axis gives Both and clearing it
                    // keeps Vertically.
                    Sprite.flip = Direction == FlipDirection.Horizontally
                        ? (newValue ? UIBasicSprite.Flip.Both : UIBasicSprite.Flip.Vertically)
                        : (newValue ? UIBasicSprite.Flip.Vertically : UIBasicSprite.Flip.Nothing);
                    break;

                case UIBasicSprite.Flip.Both:
                    // From Both, clearing the horizontal axis leaves Vertically and clearing the
                    // vertical axis leaves Horizontally; setting either axis keeps Both.
                    Sprite.flip = Direction == FlipDirection.Horizontally
                        ? (newValue ? UIBasicSprite.Flip.Both : UIBasicSprite.Flip.Vertically)
                        : (newValue ? UIBasicSprite.Flip.Both : UIBasicSprite.Flip.Horizontally);
                    break;

                default:
                    // Reached only for a flip value outside the four handled cases.
                    throw new ArgumentOutOfRangeException();
            }


        }
    }
}

/*
 * Sets the sprite name of a UISprite on the same object from each string handed to SetNewValue,
 * with SpriteNames serving as the base MultiValueBinding's Values.
 */
using System.Collections.Generic;
using Assets.Views.Base.Common.Bindings.UI;
using UnityEngine;
using System;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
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
            {
                throw new NullReferenceException("SpriteReceiver == null");
            }
        }

        protected override void SetNewValue(string value)
        {
            if (SpriteReceiver == null)
            {
                return;
            }

            SpriteReceiver.spriteName = value;
            // With PixelPerfect on, NGUI resizes the widget to the sprite's native pixel size;
            // otherwise GetAtlasSprite is called and its result discarded.
            if (PixelPerfect)
            {
                SpriteReceiver.MakePixelPerfect();
            }
            else
            {
                SpriteReceiver.GetAtlasSprite();
            }
        }
    }
}

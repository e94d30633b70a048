/*
 * Also switches the sprite's atlas: it picks the first atlas in Atlases that contains the
 * requested name, then applies the name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Bindings/Multi Sprite With Multi Atlases Binding")]
    public class MultiSpriteMultiAtlasBinding : MultiSpriteBinding
    {
        public List<UIAtlas> Atlases;
        
        protected override void SetNewValue(string value)
        {
            if (SpriteReceiver == null)
            {
                return;
            }

            SpriteReceiver.atlas = GetUiAtlas(Atlases, value);
            SpriteReceiver.spriteName = value;
            if (PixelPerfect)
            {
                SpriteReceiver.MakePixelPerfect();
            }
            else
            {
                SpriteReceiver.GetAtlasSprite();
            }
        }

        /// <summary>
        /// Searches in list order, so a name found in several atlases resolves to the earliest; no
        /// match or an empty list returns null, and that null is then assigned as the atlas.
        /// </summary>
        private static UIAtlas GetUiAtlas(List<UIAtlas> atlases, string value)
        {
            if(atlases == null || atlases.Count == 0)
            {
                return null;
            }
            foreach (var atlas in atlases)
            {
                if (atlas.GetSprite(value) != null)
                {
                    return atlas;
                }
            }
            return null;
        }
    }
}

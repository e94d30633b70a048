/*
 * Works like the sprite-name binding, but before setting the name it switches the sprite to the
 * first atlas in Atlases that contains that name. This lets one list mix names from several
 * atlases.
 */
namespace Assets.Views.Base.Common.Binding.UI
{
    using System.Collections.Generic;

    using UnityEngine;

    [AddComponentMenu("Braredex/Bindings/Multi Sprite With Multi Atlases Binding")]
    public class MultiSpriteMultiAtlasBinding : MultiSpriteBinding
    {
        public List<UIAtlas> Atlases;

        protected override void SetNewValue(string value)
        {
            if (SpriteReceiver == null)
                return;

            // When no atlas holds the name, or Atlases is null or empty, the atlas is set to null.
            SpriteReceiver.atlas = GetUiAtlas(this.Atlases, value);
            SpriteReceiver.spriteName = value;

            if (this.PixelPerfect)
                SpriteReceiver.MakePixelPerfect();
            else
                SpriteReceiver.GetAtlasSprite();

        }

        private static UIAtlas GetUiAtlas(List<UIAtlas> atlases, string value)
        {
            if (atlases == null || atlases.Count == 0)
                return null;

            // Atlases are searched in list order, so when two hold the same name the earlier one
            // wins.
            foreach (var atlase in atlases)
            {
                if (atlase.GetSprite(value) != null)
                    return atlase;
            }

            return null;
        }
    }
}

/*
 * Copies a bound Rect into the uvRect of the UITexture on the same object, optionally keeping any
 * of its four components unchanged. Bind looks up the texture and the property. It throws if the
 * texture is absent or if PropertiesHelper cannot give the property as a Rect. Otherwise it
 * subscribes OnChange, which rebuilds uvRect from the bound value and the ignore flags.
 */
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using Assets.ViewModel.Base.Common.Contextes.Core;

using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [System.Serializable]
    [AddComponentMenu("Braredex/Bindings/Texture Offset Binding")]
    [RequireComponent(typeof(UITexture))]
    public class TextureOffsetBinding : Binding
    {
        /// <summary>
        /// Each Ignore flag keeps the matching uvRect component as it is; for example, with
        /// IgnoreWidth and IgnoreHeight set, only the offset moves.
        /// </summary>
        public bool IgnoreX;
        public bool IgnoreY;
        public bool IgnoreWidth;
        public bool IgnoreHeight;

        protected UITexture Texture;

        protected Property<Rect> UvRect;
        
        protected override void Bind()
        {
            Texture = GetComponent<UITexture>();

            if (Texture == null)
            {
                throw new System.NullReferenceException("Texture is not found");
            }

            var prop = FindProperty(Path);
            
            if (prop == null)
            {
                return;
            }

            if (!PropertiesHelper.TryGetProperty(prop, out UvRect))
            {
                throw new System.NullReferenceException("Property is not found");
            }

            prop.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref UvRect);
        }

        protected override void OnChange()
        {
            if (UvRect == null)
            {
                return;
            }

            Texture.uvRect = new Rect(
                !IgnoreX ? UvRect.Value.x : Texture.uvRect.x,
                !IgnoreY ? UvRect.Value.y : Texture.uvRect.y,
                !IgnoreWidth ? UvRect.Value.width : Texture.uvRect.width,
                !IgnoreHeight ? UvRect.Value.height : Texture.uvRect.height);

            base.OnChange();
        }
    }
}

/*
 * Switches the sprite name of a UISprite on the same object by a bound boolean: Texture_1 for
 * true, Texture_2 for false. Without a UISprite, nothing changes.
 */
using Assets.Views.Base.Common.Bindings;

using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [System.Serializable]
    [AddComponentMenu("Braredex/Binding/Toogle Texture Binding")]
    public class ToogleTextureBinding : BooleanBinding
    {
        public string Texture_1;

        public string Texture_2;

        private UISprite _uiSprite;

        protected override void OnAwake()
        {
            base.OnAwake();
            _uiSprite = gameObject.GetComponent<UISprite>();
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (_uiSprite == null)
            {
                return;
            }

            _uiSprite.spriteName = newValue ? Texture_1 : Texture_2;
        }
    }
}

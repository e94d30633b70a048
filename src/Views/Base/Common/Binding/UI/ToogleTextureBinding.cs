/*
 * Switches the sprite name of the UISprite on the same GameObject by a boolean: true shows
 * Texture_1, false shows Texture_2. Nothing happens if no sprite is present.
 */
using UnityEngine;
using Assets.Views.Base.Common.Binding.Core;

namespace Assets.Views.Base.Common.Binding.UI
{
	[System.Serializable]
	[AddComponentMenu("Braredex/Binding/Toogle Texture Binding")]
	public class ToogleTextureBinding : NguiBooleanBinding
	{
		public string Texture_1;
		public string Texture_2;

		private UISprite _uiSprite;

		protected override void OnAwake ()
		{
			base.OnAwake ();

			_uiSprite = gameObject.GetComponent<UISprite>();
		}

		protected override void ApplyNewValue (bool newValue)
		{
			if (_uiSprite == null)
				return ;

			_uiSprite.spriteName = newValue ? Texture_1 : Texture_2;
		}
	}
}

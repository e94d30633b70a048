/*
 * Copies a bound Rect into the UV rectangle of the UITexture on the same GameObject, with each of
 * x, y, width and height optionally kept at its current value. Bind fetches the texture and the
 * typed property, and OnChange builds a new rect from both.
 */
using Assets.Views.Base.Common.Binding.Core.Helpers;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI
{
	[AddComponentMenu("Braredex/Bindings/Texture Offset Binding")]
	[RequireComponent(typeof (UITexture))]
	[System.Serializable]
	public class TextureOffsetBinding : Assets.Views.Base.Common.Binding.Core.NguiBinding
	{
		public bool IgnoreX;
		public bool IgnoreY;
		public bool IgnoreWidth;
		public bool IgnoreHeight;

		protected UITexture Texture;

		protected ViewModel.Base.Common.Contextes.Core.Property<Rect> UvRect;
		
		protected override void Bind()
		{
			Texture = GetComponent<UITexture>();
			// The texture is fetched on every Bind, and a missing one is an error rather than a
			// silent skip.
			if (!Texture)
			{
				throw new System.NullReferenceException("Texture is not found");
			}

			var property = FindProperty(Path);
			if (property == null)
				return ;

			// A property that is found but is not a Rect property raises an error, while a missing
			// path just leaves the binding idle.
			if (!PropertiesHelper.TryGetProperty(property, out UvRect))
			{
				throw new System.NullReferenceException("Property is not found");
			}

			property.OnChange += OnChange;
		}

		protected override void Unbind()
		{
			Unsubscribe(ref UvRect);
		}
	
		protected override void OnChange()
		{
			if (UvRect == null)
				return;

			// Ignored components are read back from the current uvRect, so they keep whatever
			// value the texture already had.
			Texture.uvRect = new Rect
			{
				x = IgnoreX ? Texture.uvRect.x : UvRect.Value.x,
				y = IgnoreY ? Texture.uvRect.y : UvRect.Value.y,
				width = IgnoreWidth ? Texture.uvRect.width : UvRect.Value.width,
				height = IgnoreHeight ? Texture.uvRect.height : UvRect.Value.height
			};

			base.OnChange();
		}
	}
}

/*
 * Applies FlipType to the loaded instance's UISprite, or to its UITexture when it has no sprite.
 * OnEnable applies it at once if an instance exists and otherwise waits for ModuleLoaded;
 * OnDisable removes that handler.
 */
using Assets.Views.Base.Common.Managing;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard
{
	public class SpriteFlipper : MonoBehaviour
	{
		public ModuleLoader Loader;
		public UIBasicSprite.Flip FlipType;

		protected void OnEnable()
		{
			if (Loader.Instance != null)
			{
				HandleLoadedPrefab();
			}
			else
			{
				Loader.ModuleLoaded += HandleLoadedPrefab;
			}
		}

		protected void OnDisable()
		{
			Loader.ModuleLoaded -= HandleLoadedPrefab;
		}

		protected void HandleLoadedPrefab()
		{
			if (Loader == null)
			{
				return;
			}

			UISprite slotSprite = Loader.Instance.GetComponent<UISprite>();

			if (slotSprite == null)
			{
				var slotTexture = Loader.Instance.GetComponent<UITexture>();

				// With neither component, nothing is flipped.
				if (slotTexture == null)
				{
					return;
				}

				slotTexture.flip = FlipType;
			}
			else
			{
				slotSprite.flip = FlipType;
			}
		}
	}
}

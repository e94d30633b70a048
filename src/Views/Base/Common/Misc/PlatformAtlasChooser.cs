/*
 * Points an NGUI reference atlas at a per-resolution atlas loaded from Resources, chosen by the
 * static CurrentScale. GetAssetsResolution returns Hd or Sd from screen height.
 */
using System.Text;
using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
	public class PlatformAtlasChooser : MonoBehaviour
	{
		private const string AtlasPath = "Textures/Atlases/";

		public static PlatformScale CurrentScale = PlatformScale.Hd;

		public static void LoadAtlasReference(UIAtlas referenceAtlas)
		{
			var scale = CurrentScale;

			var fileNameBuilder = new StringBuilder(20);
			// Example: an atlas named Ui with scale Hd loads "Textures/Atlases/Hd/Ui_Hd".
			fileNameBuilder.AppendFormat("{0}{1}/{2}_{3}", AtlasPath, scale, referenceAtlas.name, scale);
			var fileName = fileNameBuilder.ToString();

			UIAtlas atlas = Resources.Load<UIAtlas>(fileName);
			if (atlas)
			{
				referenceAtlas.replacement = atlas;
			}
			// A failed load keeps any existing replacement, and only a missing one logs an error.
			if (referenceAtlas.replacement == null)
				Debug.LogError("Empty atlas!");
		}

		public static PlatformScale GetAssetsResolution()
		{
			// Height alone decides: 1280 or taller is Hd.
			bool isHighResolutionPlatform = Screen.height >= 1280;
			return isHighResolutionPlatform ? PlatformScale.Hd : PlatformScale.Sd;
		}
	}
}

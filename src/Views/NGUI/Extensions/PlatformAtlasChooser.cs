/*
 * Swaps an NGUI reference atlas for a scale-specific atlas loaded from Resources, with the scale
 * taken from the shared CurrentScale. GetAssetsResolution picks Hd or Sd from the screen height.
 */
using Assets.Views.Base;
using UnityEngine;
using System.Text;

namespace Assets.Views.NGUI.Extensions {
    public class PlatformAtlasChooser : MonoBehaviour {
        private const string AtlasPath = "Textures/Atlases/";
        /// <summary>
        /// Read by every LoadAtlasReference call; it defaults to Hd.
        /// </summary>
        public static PlatformScale CurrentScale = PlatformScale.Hd;

        public static void LoadAtlasReference(UIAtlas referenceAtlas) {
            var scale = CurrentScale;
            var builder = new StringBuilder(20)
                .AppendFormat("{0}{1}/{2}_{3}", AtlasPath, scale, referenceAtlas.name, scale);
            var path = builder.ToString();
            var atlas = Resources.Load<UIAtlas>(path);
            if (atlas) {
                referenceAtlas.replacement = atlas;
            }
            // A failed load keeps any earlier replacement, and an error is logged only when none
            // is set.
            if (referenceAtlas.replacement == null) {
                Debug.LogError("Empty atlas!");
            }
        }

        public static PlatformScale GetAssetsResolution() {
                // Screens at least 1280 pixels tall get Hd; all others get Sd.
                var hasHighResolution = Screen.height >= 1280;
                return hasHighResolution ? PlatformScale.Hd : PlatformScale.Sd;
        }
    }
}

/*
 * Applies FlipType to the UISprite, or failing that the UITexture, on the object a ModuleLoader
 * produces. If the loader already has an instance on enable, the flip is applied at once;
 * otherwise it waits for ModuleLoaded, and that subscription is removed on disable.
 */
using Assets.Views.Base.Common.Managing;
using UnityEngine;
using ModuleLoader = Assets.Views.Base.Common.Managing.ModuleLoader;

namespace Assets.Views.Nords.Controls.Wizard2.Helpers
{
    public class SpriteFlipper : MonoBehaviour
    {
        public ModuleLoader Loader;
        public UIBasicSprite.Flip FlipType;

        protected void OnEnable()
        {
            if (Loader.Instance != null)
                HandleLoadedPrefab();
            else
                Loader.ModuleLoaded += HandleLoadedPrefab;
        }

        protected void OnDisable()
        {
            Loader.ModuleLoaded -= HandleLoadedPrefab;
        }

        protected void HandleLoadedPrefab()
        {
            if (Loader == null)
                return;

            // A UISprite takes precedence; the UITexture is used only when no UISprite is present.
            var sprite = Loader.Instance.GetComponent<UISprite>();
            if (sprite == null)
            {
                var uitex = Loader.Instance.GetComponent<UITexture>();
                if (uitex == null)
                    return;

                uitex.flip = FlipType;
            }
            else
                sprite.flip = FlipType;
        }
    }
}

/*
 * Maps an asset type enum to the Unity type used to load it: Texture or GameObject, and null for
 * any other value.
 */
using static Assets.Model.Base.Gameplay.Login.Bundles.Asset;
using UnityEngine;

namespace Assets.Views.Base.Common.Bundles
{
    public static class AssetBundleExtensions
    {
        public static System.Type ToType(this Types type)
        {
            switch (type)
            {
                case Types.Texture:
                    return typeof(Texture);

                case Types.GameObject:
                    return typeof(GameObject);

                default:
                    return null;
            }
        }
    }
}

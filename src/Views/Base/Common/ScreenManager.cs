using System;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Assets.Views.Base.Common
{
    /// <summary>
    /// Screen part of the app settings: the HD mode and the size of the UI root in UI units.
    /// </summary>
    [Serializable]
    public class ScreenManager
    {
        /// <summary>
        /// Screen height, in pixels, from which the HD atlases are used.
        /// </summary>
        public int HdMinScreenHeight = 1080;

        public bool IsHdModeSupported { get { return UnityEngine.Screen.height >= HdMinScreenHeight; } }

        /// <summary>
        /// The mode follows the screen, so the player cannot switch it.
        /// </summary>
        public bool IsHdModeSwitchable { get { return false; } }

        public bool IsHdModeEnabled { get; private set; }

        public int CurrentRootWidth { get; private set; }

        public int CurrentRoowHeight { get; private set; }

        /// <summary>
        /// Picks the mode and reads the UI root size; without a root the size stays as it was.
        /// </summary>
        public void SetMode()
        {
            IsHdModeEnabled = IsHdModeSupported;

            var root = FindUiRoot();
            if (root == null || UnityEngine.Screen.height <= 0)
                return;

            CurrentRoowHeight = root.activeHeight;
            CurrentRootWidth = Mathf.RoundToInt(root.activeHeight * (float) UnityEngine.Screen.width / UnityEngine.Screen.height);
        }

        public static UIRoot FindUiRoot()
        {
            return UnityEngine.Object.FindObjectOfType<UIRoot>();
        }

        /// <summary>
        /// The largest zoom at which the screen still sees no more than the sector, less its top
        /// and bottom margins, plus the allowed gap on each side.
        /// </summary>
        public static float CalculateMaxZoom(Vector2 sectorSize, int topConstrain, int bottomConstrain, float allowedGap)
        {
            var root = FindUiRoot();
            var height = root != null ? root.activeHeight : UnityEngine.Screen.height;
            var width = UnityEngine.Screen.height > 0 ? height * (float) UnityEngine.Screen.width / UnityEngine.Screen.height : height;

            var visibleWidth = sectorSize.x + 2 * allowedGap;
            var visibleHeight = sectorSize.y - topConstrain - bottomConstrain + 2 * allowedGap;
            if (visibleWidth <= 0 || visibleHeight <= 0)
                return 1f;

            return Mathf.Max(width / visibleWidth, height / visibleHeight);
        }
    }
}

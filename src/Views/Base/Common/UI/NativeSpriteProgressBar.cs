using UnityEngine;

namespace Assets.Plugins.Loggers
{
    /// <summary>
    /// Progress bar of Unity sprites: the Foreground sprite is scaled along x to the progress, so
    /// its pivot should sit on its left edge.
    /// </summary>
    public class NativeSpriteProgressBar : MonoBehaviour
    {
        public SpriteRenderer Foreground;

        /// <summary>
        /// Progress from 0 (empty) to 1 (full); values outside are clamped.
        /// </summary>
        public void SetProgress(float progress)
        {
            var scale = Foreground.transform.localScale;
            scale.x = Mathf.Clamp01(progress);
            Foreground.transform.localScale = scale;
        }
    }
}

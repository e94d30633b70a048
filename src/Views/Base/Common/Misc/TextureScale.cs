using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
    /// <summary>
    /// Resizes a readable Texture2D in place.
    /// </summary>
    public static class TextureScale
    {
        public enum ScaleType
        {
            /// <summary>
            /// Keeps the aspect ratio: the result is the largest size that fits the one asked for.
            /// </summary>
            SaveRatio
        }

        /// <summary>
        /// Resamples the texture to the new size, each pixel mixed from the four nearest source
        /// pixels.
        /// </summary>
        public static void Bilinear(Texture2D texture, int width, int height, ScaleType scaleType)
        {
            int sourceWidth = texture.width;
            int sourceHeight = texture.height;
            if (scaleType == ScaleType.SaveRatio)
            {
                float ratio = Mathf.Min(width / (float)sourceWidth, height / (float)sourceHeight);
                width = Mathf.Max(1, Mathf.RoundToInt(sourceWidth * ratio));
                height = Mathf.Max(1, Mathf.RoundToInt(sourceHeight * ratio));
            }

            Color[] source = texture.GetPixels();
            var result = new Color[width * height];
            float stepX = width > 1 ? (sourceWidth - 1) / (float)(width - 1) : 0f;
            float stepY = height > 1 ? (sourceHeight - 1) / (float)(height - 1) : 0f;
            for (int y = 0; y < height; y++)
            {
                float sourceY = y * stepY;
                int y0 = (int)sourceY;
                int y1 = Mathf.Min(y0 + 1, sourceHeight - 1);
                for (int x = 0; x < width; x++)
                {
                    float sourceX = x * stepX;
                    int x0 = (int)sourceX;
                    int x1 = Mathf.Min(x0 + 1, sourceWidth - 1);
                    Color bottom = Color.Lerp(source[y0 * sourceWidth + x0], source[y0 * sourceWidth + x1], sourceX - x0);
                    Color top = Color.Lerp(source[y1 * sourceWidth + x0], source[y1 * sourceWidth + x1], sourceX - x0);
                    result[y * width + x] = Color.Lerp(bottom, top, sourceY - y0);
                }
            }

            texture.Resize(width, height);
            texture.SetPixels(result);
            texture.Apply();
        }
    }
}

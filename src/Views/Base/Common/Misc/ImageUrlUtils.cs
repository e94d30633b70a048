/*
 * Builds news image URLs and resizes textures. GetUrlForPath joins the configured base URL, the
 * platform, a path and a file name chosen by SizeType. ResizeToImageSize scales a texture to the
 * fixed square size that ImageSizeTypeHelper gives for its size.
 */
using System.Collections.Generic;
using Vector2 = UnityEngine.Vector2;

namespace Assets.Views.Base.Common.Misc
{
    public static class ImageUrlUtils
    {
        public static string Path { get { return Assets.Dependencies.Build.BuildSettings.CurrentConfig.NewsImagesUrl; } }
        public const string Platform = "android";

        /// <summary>
        /// Keyed by SizeType values cast to int; a value outside 0 to 3 throws when looked up.
        /// </summary>
        public static Dictionary<int, string> ImageNames = new Dictionary<int, string>
                                                               {
                                                                   {0, "big.png"},
                                                                   {1, "big.png"},
                                                                   {2, "small.png"},
                                                                   {3, "small.png"},
                                                               };

        public static string GetUrlForPath(string path, SizeType sizeType)
        {
            // For example, path "news/12" with NormalPreview gives Path +
            // "/android/news/12/small.png".
            return string.Format("{0}/{1}/{2}/{3}", Path, Platform, path, ImageNames[(int) sizeType]);
        }

        public static bool ResizeToImageSize(UnityEngine.Texture2D texture, ImageSizeType size)
        {
            return ScaleTexture(texture, ImageSizeTypeHelper.GetSize(size));
        }

        /// <summary>
        /// Returns false without scaling when the size has a zero dimension or the texture already
        /// matches. For example, Medium on a 512x512 texture scales it toward 128x128 while keeping
        /// the ratio, and returns true.
        /// </summary>
        private static bool ScaleTexture(UnityEngine.Texture2D texture, Vector2 size)
        {
            var width = (int)(size.x);
            var weight = (int)(size.y);

            if (width == 0 || weight == 0)
                return false;

            if (texture.width == width && texture.height == weight)
                return false;

            TextureScale.Bilinear(texture, width, weight, TextureScale.ScaleType.SaveRatio);
            return true;
        }

        public static class ImageSizeTypeHelper
        {
            private const string MediumExtesion = " mr";
            private const string BigExtension = " br";

            /// <summary>
            /// Original maps to an empty suffix and unlisted values to null.
            /// </summary>
            public static string GetExtension(ImageSizeType size)
            {
                switch (size)
                {
                    case ImageSizeType.Big:
                        return BigExtension;

                    case ImageSizeType.Medium:
                        return MediumExtesion;

                    case ImageSizeType.Original:
                        return string.Empty;

                    default:
                        return null;
                }
            }

            /// <summary>
            /// Original and unlisted values give a zero vector, which ScaleTexture treats as no
            /// resize.
            /// </summary>
            public static Vector2 GetSize(ImageSizeType size)
            {
                switch (size)
                {
                    case ImageSizeType.Medium:
                        return new Vector2(128, 128);

                    case ImageSizeType.Big:
                        return new Vector2(256, 256);
                }

                return Vector2.zero;
            }
        }

        public enum ImageSizeType
        {
            Original,
            Medium,
            Big
        }

        public enum SizeType
        {
            Normal,
            Large,
            NormalPreview,
            LargePreview
        }
    }
}

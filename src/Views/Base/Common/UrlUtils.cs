using System;

namespace Assets.Views.Base.Common
{
    public static class UrlUtils
    {
        /// <summary>
        /// Decodes a form-encoded value: "+" stands for a space and %XX for a UTF-8 byte.
        /// </summary>
        public static string UrlDecode(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }
    }
}

using Json;

namespace Assets.Common.Extensions
{
    /// <summary>
    /// One language version of a localized bundle in the manifest: the locale that suffixes the
    /// bundle's name and that locale's own bundle version.
    /// </summary>
    public class LocaleInfo
    {
        [Json("l")]
        public string Locale;
        [Json("v")]
        public int Version;

        public override bool Equals(object obj)
        {
            var other = obj as LocaleInfo;
            return other != null && string.Equals(Locale, other.Locale) && Version == other.Version;
        }

        public override int GetHashCode()
        {
            return (Locale != null ? Locale.GetHashCode() : 0) * 397 ^ Version;
        }
    }
}

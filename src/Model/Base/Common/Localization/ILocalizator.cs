/*
 * Contract for key-based text lookup, with optional format arguments, a locale string, a
 * CultureInfo and a replaceable not-found policy.
 */
using System.Globalization;

namespace Assets.Model.Base.Common.Localization
{
    public interface ILocalizator
    {
        ILocalizationPolicy NotFoundPolicy { get; set; }

        string Locale { get; }

        string Localize(string key);

        string Localize(string key, params object[] args);

        CultureInfo CurrentCulture { get; }
    }
}

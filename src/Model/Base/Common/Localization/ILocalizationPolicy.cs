/*
 * Callback held by ILocalizator.NotFoundPolicy; it maps a key that found no match to a returned
 * string.
 */
namespace Assets.Model.Base.Common.Localization
{
    public interface ILocalizationPolicy
    {
        string OnKeyNotFoundHandler(string key);
    }
}

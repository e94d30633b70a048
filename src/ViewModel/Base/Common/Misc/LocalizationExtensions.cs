using Assets.Model.Base.Common.Localization;

namespace Assets.ViewModel.Base.Common.Misc
{
    /// <summary>
    /// Lets a localization key be localized in place: "key".Localize().
    /// </summary>
    public static class LocalizationExtensions
    {
        public static string Localize(this string key)
        {
            return Localizer.Instance.Localize(key);
        }

        public static string Localize(this string key, params object[] args)
        {
            return Localizer.Instance.Localize(key, args);
        }
    }
}

using Assets.Model.Base.Common.Localization;

namespace Assets.Model.Base.Gameplay.Construction
{
    /// <summary>
    /// Localizes through Localizer; while no localizator is set the key itself is given, as
    /// Localizer.SafeLocalize does.
    /// </summary>
    public class SafeLocalization
    {
        public static readonly SafeLocalization Instance = new SafeLocalization();

        public string GetText(string key, params object[] args)
        {
            return Localizer.Instance != null ? Localizer.Instance.Localize(key, args) : key;
        }
    }

    public static class LocalizationKeys
    {
        public const string ITEM_LOOT_CHEST_DESCRIPTION_FORMAT = "items-blackMarketItem-lootChest-description";
    }
}

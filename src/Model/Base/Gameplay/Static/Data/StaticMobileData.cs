/*
 * Carries localized release notes and a store link string read from JSON, with no logic.
 */
using Assets.Model.Base.Common.Localization;
using Json;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticMobileData
    {
        [JsonAttribute("r")]
        public LocalizedText[] ReleaseNotes;

        [JsonAttribute("s")]
        public string AppStoreUrl;
    }
}

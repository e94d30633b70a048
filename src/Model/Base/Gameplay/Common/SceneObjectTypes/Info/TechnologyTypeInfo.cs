/*
 * A technology type: localized bonus and upgrade descriptions, an optional trade-block flag, and
 * per-level TechnologyLevelInfo entries read through the 1-based GetLevelInfo extension.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Json;

namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info {

    [Serializable]
    public class TechnologyTypeInfo : ILeveledTypeInfo<TechnologyLevelInfo> {
        [JsonAttribute("de")]
        public LocalizedText BonusDescription;
        [JsonAttribute("ud")]
        public LocalizedText UpgradeDescription;
        [JsonAttribute("b")]
        public bool? IsBlockedForeTrade;
        [JsonAttribute("lc")]
        public TechnologyLevelInfo[] LevelInfos { get; set; }
    }
}

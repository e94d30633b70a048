/*
 * A gem type: the troop type ids it affects and its per-level GemLevelInfo array, read through the
 * 1-based GetLevelInfo extension.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info {
    public class GemTypeInfo : ILeveledTypeInfo<GemLevelInfo> {
        [JsonAttribute("a")]
        public List<int> AffectedTypes;
        [JsonAttribute("li")]
        public GemLevelInfo[] LevelInfos { get; private set; }
    }
}

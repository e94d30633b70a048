/*
 * Describes a clicked building: an optional click id, the building id, and the resources
 * collected.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Json;

namespace Assets.Model.Base.Gameplay.SectorScene
{
    public class ClickedBuildingInfo
    {
        [Json("c")]
        public long? ClickId;

        [Json("i")]
        public long BuildingId;

        [Json("r")]
        public Resources CollectedResources;

        /// <summary>
        /// JsonSkip keeps this object reference out of serialization, so it is only set locally.
        /// </summary>
        [JsonSkip]
        public SceneObject Building;
    }
}

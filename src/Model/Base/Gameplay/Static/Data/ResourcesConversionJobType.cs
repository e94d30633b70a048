/*
 * Static conversion job type: the resources taken in, the resources given out, the type of the
 * output resource and an optional duration in hours.
 */
using Assets.Model.Base.Gameplay.Common;

namespace Assets.Model.Base.Gameplay.Static.Data {
    public class ResourcesConversionJobType {
        [Json.Json("i")]
        public int Id;

        [Json.Json("c")]
        public Resources InResources;

        [Json.Json("o")]
        public Resources OutResources;

        [Json.Json("d")]
        public double? DurationHours;

        [Json.Json("t")]
        public ResourceTypeId OutResourceTypeId;
    }
}

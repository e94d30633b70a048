using System;
using Assets.Model.Base.Gameplay.Common;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.Notes {
    public class LocationNoteMineData {
        [Json("t")] public int TypeId;
        [Json("e")] public ResourceTypeId? ResourceTypeId;

        [Json("r")] public double ResourceTotal;
        [Json("m")] public long? MaxArtifactIssueCost;
        [Json("f")] public DateTime TimeFound;
        [Json("l")] public double TimeToLiveDays;
        [Json("c")] public DateTime? DateFinalized;
        [Json("b")] public double CollectedResourceLimit;
        [Json("d")] public double CollectionTimeDelayHours;
        [Json("n")] public int? AttackersMinimalLevel;
        [Json("x")] public int? AttackersMaximalLevel;


        [Json("df")] public DateTime? FreeFrom;

        #region Dynamic

        [Json("dr")] public double? Resources;

        [Json.JsonSkip]
        public bool IsDynamic { get { return Resources != null; } }

        #endregion
    }
}

/*
 * Holds the user's artifacts and slot layout. It derives the bonuses of artifacts in active
 * storage and finds the next artifact expiry. ActiveInfos is the single filter behind the bonus
 * queries: the storage place comes from each object's own info, and the bonus values come from its
 * type's artifact info. GetNextEvent scans every artifact, active or not, for one with limited
 * active days. Update and CalcHash keep this data in line with a newer copy during normalization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Normalization;

namespace Assets.Model.Base.Gameplay.Artifacts
{
    /// <summary>
    /// The user's artifacts by id and the layout of the active slots (artifact ids, 0 for an empty
    /// slot). Only artifacts in the active storage give bonuses; those with active days expire.
    /// </summary>
    public class UserArtifactData : INormalizable, IUpdatable<UserArtifactData>
    {
        [JsonAttribute("a")]
        public Dictionary<long, SceneObject> Artifacts;

        [JsonAttribute("l")]
        public List<long> ArtifactsLayout;

        /// <summary>
        /// The query is lazy, so it is rebuilt on each enumeration. It drops null artifacts, those
        /// without per-object info, those outside Active storage, and those whose type has no
        /// artifact info.
        /// </summary>
        private IEnumerable<ArtifactTypeInfo> ActiveInfos
        {
            get
            {
                if (Artifacts == null) return Enumerable.Empty<ArtifactTypeInfo>();
                return Artifacts.Values
                    .Where(a => a != null && a.ArtifactInfo != null && a.ArtifactInfo.StorageId == ArtifactStorageId.Active)
                    .Select(a => a.Type == null ? null : a.Type.ArtifactInfo)
                    .Where(i => i != null);
            }
        }

        /// <summary>
        /// Bonuses of the active artifacts summed per affected type id; only the given types when
        /// types is set.
        /// </summary>
        public Dictionary<int, ArtifactTypeInfo> GetBonusesByAffectedTypes(int[] types = null)
        {
            // There is one accumulator per affected type id, seeded with AffectedTypes holding
            // just that id. For example, two active artifacts affecting type 3, each with
            // AttackBonus 10, give result[3].AttackBonus of 20.
            var result = new Dictionary<int, ArtifactTypeInfo>();
            foreach (var info in ActiveInfos)
            {
                if (info.AffectedTypes == null) continue;
                foreach (var typeId in info.AffectedTypes)
                {
                    // A non-null but empty types array filters out everything and yields an empty
                    // map.
                    if (types != null && !types.Contains(typeId)) continue;
                    ArtifactTypeInfo sum;
                    if (!result.TryGetValue(typeId, out sum))
                        result.Add(typeId, sum = new ArtifactTypeInfo { AffectedTypes = new[] { typeId } });
                    Add(sum, info);
                }
            }
            return result;
        }

        private static void Add(ArtifactTypeInfo sum, ArtifactTypeInfo info)
        {
            sum.AttackBonus = Add(sum.AttackBonus, info.AttackBonus);
            sum.DefenseBonus = Add(sum.DefenseBonus, info.DefenseBonus);
            sum.IntelligenceBonus = Add(sum.IntelligenceBonus, info.IntelligenceBonus);
            sum.MovementSpeedBonus = Add(sum.MovementSpeedBonus, info.MovementSpeedBonus);
            sum.ConstructionSpeedBonus = Add(sum.ConstructionSpeedBonus, info.ConstructionSpeedBonus);
            sum.PriceBonus = Add(sum.PriceBonus, info.PriceBonus);
            sum.CarryingCapacityBonus = Add(sum.CarryingCapacityBonus, info.CarryingCapacityBonus);
            sum.TechResearchSpeedBonus = Add(sum.TechResearchSpeedBonus, info.TechResearchSpeedBonus);
            sum.SectorDefenseBonus = Add(sum.SectorDefenseBonus, info.SectorDefenseBonus);
            sum.SectorIntelligenceDefenseBonus = Add(sum.SectorIntelligenceDefenseBonus, info.SectorIntelligenceDefenseBonus);
            sum.ResourcesConsumptionBonus = Add(sum.ResourcesConsumptionBonus, info.ResourcesConsumptionBonus);
            // The mining bonus is summed only when the artifact sets one, starting from a new
            // Resources when the sum has none yet.
            if (info.ResourcesMiningBonus != null)
                sum.ResourcesMiningBonus = (sum.ResourcesMiningBonus ?? new Resources()).Add(info.ResourcesMiningBonus);
        }

        /// <summary>
        /// A bonus no artifact sets stays null. Otherwise a null running sum counts as 0: (null, 5)
        /// gives 5, and (5, null) gives 5.
        /// </summary>
        private static double? Add(double? a, double? b)
        {
            if (!b.HasValue) return a;
            return a.GetValueOrDefault() + b.Value;
        }

        /// <summary>
        /// Mining bonus of the active artifacts in percent per resource.
        /// </summary>
        public Resources GetResourceMiningBonus()
        {
            var result = new Resources();
            foreach (var info in ActiveInfos)
                if (info.ResourcesMiningBonus != null) result = result.Add(info.ResourcesMiningBonus);
            return result;
        }

        public double GetResourcesConsumptionBonus()
        {
            // Unset bonuses count as 0, so with no active artifacts the sum is 0.
            return ActiveInfos.Sum(i => i.ResourcesConsumptionBonus.GetValueOrDefault());
        }

        public double GetTechnologyResearchSpeedBonus()
        {
            return ActiveInfos.Sum(i => i.TechResearchSpeedBonus.GetValueOrDefault());
        }

        /// <summary>
        /// The first expiry of an artifact with active days, within (current, time].
        /// </summary>
        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            // A null map returns before the user context is read.
            if (Artifacts == null) return null;

            var current = user.Normalization.Time;
            SceneObject next = null;
            DateTime nextTime = DateTime.MaxValue;
            foreach (var artifact in Artifacts.Values)
            {
                if (artifact == null || artifact.ArtifactInfo == null || artifact.Type == null || artifact.Type.ArtifactInfo == null) continue;
                var days = artifact.Type.ArtifactInfo.ActiveDays;
                if (!days.HasValue) continue;
                // An artifact issued at T with ActiveDays 2 expires at T plus 2 days. Artifacts
                // without ActiveDays never expire here.
                var expiry = artifact.ArtifactInfo.Issued.AddDays(days.Value);
                // The window excludes the current time and includes time. The strict less-than
                // keeps the first artifact enumerated when two share an expiry.
                if (current < expiry && expiry <= time && expiry < nextTime)
                {
                    next = artifact;
                    nextTime = expiry;
                }
            }
            return next == null ? null : new NEventArtifact(next, nextTime);
        }

        public void Update(UserEditContext user, UserArtifactData other)
        {
            // Artifacts are merged through UpdatableUtils. The layout is replaced by other's list
            // as a whole.
            UpdatableUtils.UpdateAll(user, ref Artifacts, other.Artifacts);
            ArtifactsLayout = other.ArtifactsLayout;
        }

        public int CalcHash()
        {
            unchecked
            {
                // The unchecked block lets the multiply by 397 wrap on overflow. Each entry mixes
                // its key hash with its value's hash, and a null map, value or layout contributes
                // 0.
                int hash = Artifacts == null ? 0 : UpdatableUtils.CalcHash(Artifacts, kvp => kvp.Key.GetHashCode() * 397 ^ (kvp.Value == null ? 0 : kvp.Value.CalcHash()));
                hash = hash * 397 ^ (ArtifactsLayout == null ? 0 : UpdatableUtils.CalcHash(ArtifactsLayout));
                return hash;
            }
        }
    }
}

/*
 * Describes one raid location on the map as a record read from short JSON keys. Update merges a
 * fresh server copy into this instance and raises LocationChanged only when one of four fields
 * changes. CalcHash folds all fields into one int.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.Model.Base.Gameplay.Raids.Data
{
    public class RaidLocation : INote<long>, IUpdatable<RaidLocation>
    {
        [Json.Json("i")]
        public long Id { get; set; }
        [Json.Json("t")]
        public RaidLocationTypeId TypeId;
        [Json.Json("a")]
        public DateTime TimeAdded;
        [Json.Json("f")]
        public bool Closed;
        [Json.Json("m")]
        public MapPos MapPos;
        [Json.Json("l")]
        public int Level;
        [Json.Json("s")]
        public int Strength;
        /// <summary>
        /// Read only through Update and CalcHash here.
        /// </summary>
        [Json.Json("o")]
        public long ALost;
        [Json.Json("c")]
        public int Attacked;
        [Json.Json("r")]
        public RaidLocationStoryInfo StoryInfo;

        /// <summary>
        /// Looked up in static data on every access, not cached.
        /// </summary>
        public RaidLocationType Type
        {
            get
            {
                return StaticData.GetRaidLocationType(TypeId);
            }
        }

        public RaidLocationKindId KindId
        {
            get { return Type.KindId; }
        }

        /// <summary>
        /// Id is never copied. Callers match items by Id before calling, so it must already be
        /// equal.
        /// </summary>
        public void Update(UserEditContext user, RaidLocation other)
        {
            // These descriptive fields are overwritten without change tracking, so changing only
            // them raises no event.
            TypeId = other.TypeId;
            TimeAdded = other.TimeAdded;
            MapPos = other.MapPos;
            Level = other.Level;
            StoryInfo = other.StoryInfo;

            bool wasModified = false;

            // Every Update call runs, with no short-circuit, because |= evaluates its right side.
            // So all four fields are copied even after the first one reports a change.
            wasModified |= UpdatableUtils.Update(ref Closed, other.Closed);
            wasModified |= UpdatableUtils.Update(ref Attacked, other.Attacked);
            wasModified |= UpdatableUtils.Update(ref Strength, other.Strength);
            wasModified |= UpdatableUtils.Update(ref ALost, other.ALost);

            if (wasModified)
                user.Raids.LocationChanged.Enqueue(this);
        }

        /// <summary>
        /// Uses the multiply-by-397-then-XOR pattern, and unchecked lets the multiplications wrap
        /// on overflow instead of throwing. A null MapPos or StoryInfo contributes 0.
        /// </summary>
        public int CalcHash()
        {
            int hash = Level;
            hash = unchecked((hash * 397) ^ Strength);
            hash = unchecked((hash * 397) ^ Attacked);
            hash = unchecked((hash * 397) ^ (int)TypeId);
            hash = unchecked((hash * 397) ^ Id.GetHashCode());
            hash = unchecked((hash * 397) ^ ALost.GetHashCode());
            hash = unchecked((hash * 397) ^ Closed.GetHashCode());
            hash = unchecked((hash * 397) ^ TimeAdded.GetHashCode());
            hash = unchecked((hash * 397) ^ (MapPos != null ? MapPos.GetHashCode() : 0));
            // Multiplication binds tighter than XOR, so this is (StoryId * 397) ^ StepId.
            hash = unchecked((hash * 397) ^ (StoryInfo != null ? StoryInfo.StoryId * 397 ^ StoryInfo.StepId : 0));
            return hash;
        }
    }
}

/*
 * Holds the user's bluelight states keyed by event id, plus overflow points and the last bluelight
 * event id. Update merges the dictionary through UpdatableUtils.UpdateAll, passing a callback that
 * queues OnOpened for a state and null for the other callback, then overwrites the two scalars.
 * CalcHash mixes both scalars with a hash over the dictionary entries.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Bluelight.Data
{
    public class UserBluelightData : IUpdatable<UserBluelightData>
    {
        [JsonAttribute("d")]
        public Dictionary<long, BluelightState> BluelightByEventIds;

        [JsonAttribute("p")]
        public double PointsOverflow;

        [JsonAttribute("l")]
        public long LastBluelightEventId;

        public void Update(UserEditContext user, UserBluelightData other)
        {
            UpdatableUtils.UpdateAll(user, ref BluelightByEventIds, other.BluelightByEventIds, (u, e) => u.Bluelight.OnOpened.Enqueue(e), null);
            PointsOverflow = other.PointsOverflow;
            LastBluelightEventId = other.LastBluelightEventId;
        }

        public int CalcHash()
        {
            // A null dictionary contributes 0 to the final value.
            var result = PointsOverflow.GetHashCode();
            result = (result * 397) ^ LastBluelightEventId.GetHashCode();
            // Each entry combines its key with the state's CalcHash.
            result = (result * 397) ^ (BluelightByEventIds != null ? UpdatableUtils.CalcHash(BluelightByEventIds, kvp => kvp.Key.GetHashCode() * 397 ^ kvp.Value.CalcHash()) : 0);
            return result;
        }
    }
}

/*
 * Keeps completed progress per story id. Update swaps in the other dictionary reference wholesale,
 * without a per-entry merge.
 */
using System.Collections.Generic;

namespace Assets.Model.Base.Gameplay.Raids.Data
{
    public class UserRaidStoryData : IUpdatable<UserRaidStoryData>
    {
        [Json.Json("s")]
        public Dictionary<int, UserStoryInfo> StoryInfoById;

        public void Update(UserEditContext user, UserRaidStoryData other)
        {
            StoryInfoById = other.StoryInfoById;
        }

        /// <summary>
        /// Hashes the keys and values separately and combines them. It requires StoryInfoById to be
        /// non-null.
        /// </summary>
        public int CalcHash()
        {
            return UpdatableUtils.CalcHash(StoryInfoById.Keys)*397 ^ UpdatableUtils.CalcHash(StoryInfoById.Values);
        }
    }
}

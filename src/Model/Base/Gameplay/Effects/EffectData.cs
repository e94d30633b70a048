/*
 * Serialized container of a user's effect items and object-id counter, with a merge from another
 * copy and a hash.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Effects
{
    public class EffectData : IUpdatable<EffectData>
    {
        [JsonAttribute("s")] public List<EffectItem> EffectItems;
        [JsonAttribute("n")] public long NextObjectId;

        public void Update(UserEditContext user, EffectData other)
        {
            // Items are paired by Identical, which compares type, owner and target but not states.
            // So an effect whose states changed still counts as the same item. Both callbacks
            // enqueue OnEffectsChanged.
            UpdatableUtils.UpdateAll(user, ref EffectItems, other.EffectItems, Identical, (u, i) => u.Effect.OnEffectsChanged.Enqueue(), (u, i) => u.Effect.OnEffectsChanged.Enqueue());
            NextObjectId = other.NextObjectId;
        }

        static bool Identical(EffectItem current, EffectItem other)
        {
            return current.TypeId == other.TypeId && current.OwnerUserId == other.OwnerUserId &&
                   current.TargetUserId == other.TargetUserId;
        }

        public int CalcHash()
        {
            var hash = (int)NextObjectId;
            // List<T> does not override GetHashCode, so this part follows the list instance rather
            // than its contents.
            hash = 397 * hash ^ (EffectItems == null ? 0 : EffectItems.GetHashCode());
            return hash;
        }
    }
}

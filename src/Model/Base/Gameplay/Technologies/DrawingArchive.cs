    /*
     * Serializable record of a user's drawings plus click-tracking state, stored under short JSON
     * keys. Update merges another instance into this one, raising the user's drawing add and
     * remove events for list changes. CalcHash folds every field into one value.
     */
    using Json;
namespace Assets.Model.Base.Gameplay.Technologies
{
    using System.Collections.Generic;
    using Assets.Model.Base.Gameplay.Common.SceneObjects;


    public class DrawingArchive : IUpdatable<DrawingArchive>
    {
        /// <summary>
        /// Only this list starts non-null. The other fields may be null, and CalcHash treats a null
        /// list as 0.
        /// </summary>
        [JsonAttribute("d")]
        public List<SceneObject> Drawings = new List<SceneObject>();

        [JsonAttribute("c")]
        public List<long> ClicksForUserIds;

        [JsonAttribute("o")]
        public List<long> ClicksFromUserIds;

        [JsonAttribute("y")]
        public System.DateTime? LastClickDateByOtherUser;

        [JsonAttribute("x")]
        public int CurrentClicksCount;

        [JsonAttribute("a")]
        public List<DrawingPart> AddedDrawingPartsForClicks;

        public void Update(UserEditContext user, DrawingArchive other)
        {
            // Drawings are matched by TypeId. Entries that appear or disappear are queued on the
            // user's Drawings.OnAdded or Drawings.OnRemoved.
            UpdatableUtils.UpdateAll(user, ref this.Drawings, other.Drawings, (t, o) => t.TypeId == o.TypeId,
                                     (u, o) => u.Drawings.OnAdded.Enqueue(o), (u, o) => u.Drawings.OnRemoved.Enqueue(o));
            // These fields are replaced outright. The lists are assigned by reference, so both
            // archives then point to the same list objects.
            this.ClicksForUserIds = other.ClicksForUserIds;
            this.ClicksFromUserIds = other.ClicksFromUserIds;
            this.LastClickDateByOtherUser = other.LastClickDateByOtherUser;
            this.CurrentClicksCount = other.CurrentClicksCount;
            this.AddedDrawingPartsForClicks = other.AddedDrawingPartsForClicks;
        }

        public int CalcHash()
        {
            // Multiply-by-397-then-xor chain, so field order affects the result. A null date
            // hashes to 0 through Nullable.GetHashCode.
            var hash = this.CurrentClicksCount;
            hash = hash * 397 ^ this.LastClickDateByOtherUser.GetHashCode();
            hash = hash * 397 ^ (this.Drawings == null ? 0 : this.Drawings.CalcHash(o => o.CalcHash()));
            hash = hash * 397 ^ (this.ClicksForUserIds == null ? 0 : this.ClicksForUserIds.CalcHash());
            hash = hash * 397 ^ (this.ClicksFromUserIds == null ? 0 : this.ClicksFromUserIds.CalcHash());
            hash = hash * 397 ^ (this.AddedDrawingPartsForClicks == null ? 0 : this.AddedDrawingPartsForClicks.CalcHash());
            return hash;
        }
    }
}

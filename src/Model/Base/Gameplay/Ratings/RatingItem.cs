/*
 * One entry in a rating top. Merges match entries by EntityId, overwriting ObjId and Points but
 * keeping Time.
 */
using System;
using Json;

namespace Assets.Model.Base.Gameplay.Ratings
{
    public class RatingItem
    {
        [Json("u")] public long EntityId;
        [Json("o")] public long? ObjId;
        [Json("p")] public long Points;
        [Json("t")] public DateTime? Time;
    }
}

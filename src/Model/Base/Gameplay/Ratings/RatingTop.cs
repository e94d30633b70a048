/*
 * A page of rating items. Merging changes Items only, leaving StartPosition and ItemPositions as
 * they were first stored.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Ratings
{
    public class RatingTop
    {
        [Json("t")] public List<RatingItem> Items;
        [Json("p")] public int StartPosition;
        [Json("i")] public List<int> ItemPositions;
    }
}

/*
 * Rating items grouped under integer keys, together with the date of the rating they belong to.
 */
using System;
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Ratings
{
    public class RatingWinners
    {
        [Json("d")] public DateTime? RatingDate;
        [Json("t")] public Dictionary<int, List<RatingItem>> Tops;
    }
}

/*
 * Shared reply shape for rating requests; RatingManager.Update(period, output) reads each of its
 * fields. Its JSON keys match the same-named fields in the find-alliances and rating-top replies.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Users.Notes;
using Json;

namespace Assets.Model.Base.Gameplay.Ratings
{
    public class RatingOutput
    {
        [Json("c")] public DateTime? ThisWeekRatingTime;
        [Json("l")] public DateTime? LastWeekRatingTime;
        [Json("t")] public Dictionary<long, RatingTop> Tops;
        [Json("u")] public List<UserNote> UserNotes;
        [Json("x")] public List<AllianceNote> UserAlliances;
        [Json("a")] public List<AllianceNote> AllianceNotes;
        [Json("o")] public List<UserNote> AllianceOwners;
    }
}

/*
 * Searches alliance ratings by name over a window that starts at an index, and always asks the
 * server for short names too. On success the reply is spread across the shared model: tops go into
 * the all-time rating store, and the two week times replace the stored ones. Alliance notes and
 * the user notes of alliance owners are refreshed as well.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Ratings
{
    public class FindAlliancesRatingCmd : GameCmd<FindAlliancesRatingCmd.Input, FindAlliancesRatingCmd.Output>
    {
        public FindAlliancesRatingCmd(string name, int indexFrom, int count)
        {
            Init("Rating.FindAlliances", new Input
            {
                Name = name,
                IndexFrom = indexFrom,
                MaxCount = count,
                WithShortNames = true
            });
        }

        protected override void OnOk(Output result)
        {
            // Tops are filed under the all-time period whatever their rating type, and each one
            // merges by EntityId into any top already held for that type.
            AppModel.Ratings.Update(RatingPeriod.AllTime, result.Tops);
            AppModel.Ratings.UpdateTime(result.LastWeekRatingTime, result.ThisWeekRatingTime);
            AppModel.AllianceNotes.Update(result.AllianceNotes);
            AppModel.UserNotes.Update(result.AllianceOwners);
        }

        public class Input
        {
            [Json("n")] public string Name;
            [Json("f")] public int IndexFrom;
            [Json("c")] public int MaxCount;
            [Json("s")] public bool WithShortNames;
        }

        public class Output
        {
            [Json("c")] public DateTime? ThisWeekRatingTime;
            [Json("l")] public DateTime? LastWeekRatingTime;
            [Json("t")] public Dictionary<long, RatingTop> Tops;
            [Json("a")] public List<AllianceNote> AllianceNotes;
            [Json("o")] public List<UserNote> AllianceOwners;
        }
    }
}

/*
 * Runs the "Rating.FindAlliance" server command with an alliance id and a count. On success it
 * pushes the reply into the shared model: the rating tops, the weekly rating times, and the user
 * and alliance notes that the tops refer to.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Ratings
{
    public class FindAllianceRatingCmd : GameCmd<FindAllianceRatingCmd.Input, FindAllianceRatingCmd.Output>
    {
        public FindAllianceRatingCmd(long allianceId, int count)
        {
            const string commandName = "Rating.FindAlliance";

            var input = new Input();
            input.AllianceId = allianceId;
            input.Count = count;

            Init(commandName, input);
        }

        /// <summary>
        /// Refreshes four stores in turn, in a fixed order, and touches no user state.
        /// </summary>
        protected override void OnOk(Output result)
        {
            // The tops are always stored under the all-time period, whatever the command found.
            AppModel.Ratings.Update(RatingPeriod.AllTime, result.Tops);
            AppModel.Ratings.UpdateTime(result.LastWeekRatingTime, result.ThisWeekRatingTime);
            AppModel.UserNotes.Update(result.UserNotes);
            AppModel.AllianceNotes.Update(result.AllianceNotes);
        }

        public class Input
        {
            [Json.Json("a")]
            public long AllianceId;

            [Json.Json("c")]
            public int Count;
        }

        public class Output
        {
            /// <summary>
            /// Either time may be null, and it is passed on to UpdateTime as received.
            /// </summary>
            [Json.Json("c")]
            public DateTime? ThisWeekRatingTime;
            [Json.Json("l")]
            public DateTime? LastWeekRatingTime;
            /// <summary>
            /// Keyed by long; the Ratings store decides what the key means.
            /// </summary>
            [Json.Json("t")]
            public Dictionary<long, RatingTop> Tops;
            [Json.Json("u")]
            public List<UserNote> UserNotes;
            [Json.Json("a")]
            public List<AllianceNote> AllianceNotes;
        }
    }
}

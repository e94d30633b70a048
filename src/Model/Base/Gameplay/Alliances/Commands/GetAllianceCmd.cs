/*
 * Fetches full data for one alliance from the segment recorded in its note, with HTTP failover
 * disabled. The note stays available through Note for code handling the response. OnOk caches only
 * the returned user notes. The alliance data, ratings and troop statistics are left in the
 * response.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.HttpServer.Failover;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class GetAllianceCmd : GameCmd<long, GetAllianceCmd.Output>
    {
        public GetAllianceCmd(AllianceNote note)
        {
            Note = note;
            Init("GetAlliance", note.Id).SetSegment(note.SegmentId);
            SetFailover(HttpFailover.Disabled);
        }

        /// <summary>
        /// Set once in the constructor, from the note whose Id and SegmentId built the request.
        /// </summary>
        public AllianceNote Note { get; private set; }

        protected override void OnOk(Output result)
        {
            // Only the user notes are merged into the model here.
            AppModel.UserNotes.Update(result.UserNotes);
        }

        public class Output
        {
            [Json("i")]
            public long AllianceId;

            [Json("n")]
            public string Name;

            [Json("d")]
            public AllianceGameData AllianceData;

            [Json("u")]
            public List<UserNote> UserNotes;

            [Json("p")]
            public int RatingLevelPos;

            [Json("v")]
            public double RatingValue;

            [Json("w")]
            public KnownAllianceData KnownAllianceData;

            [Json("z")]
            public Dictionary<long, Dictionary<long, AllianceUserTroopsStats>> TowerUnitsStats;

            [Json("m")]
            public Dictionary<long, AllianceUserTroopsStats> UserTroopsStats;

            [Json("b")]
            public Dictionary<long, AllianceUserTroopsStats> UserTroopsStatsLastWeek;
        }
    }
}

/*
 * Requests one slice of a rating top for a given type and period, built around an entity with its
 * points, a move and a count. The reply is merged into the shared rating store. Type and period
 * come from the constructor, not from the reply, so the items are filed under the values that were
 * asked for. User notes, alliance owners, the user's alliances and alliance notes are refreshed
 * after the tops.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Ratings
{
    public class GetRatingTopCmd : GameCmd<GetRatingTopCmd.Input, GetRatingTopCmd.Output>
    {
        private readonly RatingType _type;
        private readonly RatingPeriod _period;

        public GetRatingTopCmd(RatingType type, RatingPeriod period, long entityId, long points, int move, int count)
        {
            _type = type;
            _period = period;
            Init("Rating.GetTop", new Input
            {
                RatingType = type,
                RatingPeriod = period,
                EntityId = entityId,
                Points = points,
                Move = move,
                Count = count
            });
        }

        protected override void OnOk(Output result)
        {
            // The new RatingTop carries only Items. If a top already exists for this period and
            // type, the items are merged into it by EntityId, and its StartPosition and
            // ItemPositions are kept.
            AppModel.Ratings.Update(_period, _type, new RatingTop { Items = result.TopItems });
            // Extra items are filed under the pure-territory rating for the same period (the top
            // AlliancesDataContext reads them as), and only when the server sent them.
            if (result.AdditionalItems != null)
            {
                AppModel.Ratings.Update(_period, RatingType.AlliancePureTerritory, new RatingTop { Items = result.AdditionalItems });
            }
            AppModel.UserNotes.Update(result.UserNotes);
            AppModel.UserNotes.Update(result.AllianceOwners);
            AppModel.AllianceNotes.Update(result.UserAlliances);
            AppModel.AllianceNotes.Update(result.AllianceNotes);
        }

        public class Input
        {
            [Json("t")] public RatingType RatingType;
            [Json("r")] public RatingPeriod RatingPeriod;
            [Json("u")] public long EntityId;
            [Json("p")] public long Points;
            [Json("m")] public int Move;
            [Json("c")] public int Count;
        }

        public class Output
        {
            /// <summary>
            /// Filed under the type passed to the constructor, whatever the server meant by it.
            /// </summary>
            [Json("t")] public List<RatingItem> TopItems;
            [Json("d")] public List<RatingItem> AdditionalItems;
            [Json("u")] public List<UserNote> UserNotes;
            [Json("x")] public List<AllianceNote> UserAlliances;
            [Json("a")] public List<AllianceNote> AllianceNotes;
            [Json("o")] public List<UserNote> AllianceOwners;
        }
    }
}

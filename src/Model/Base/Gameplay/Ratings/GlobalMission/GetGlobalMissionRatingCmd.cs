/*
 * Requests the global mission rating for a league, limited to a count and optionally tied to one
 * mission prototype (sent as null when omitted). The reply is stored under the all-time period,
 * together with its week times and notes.
 */
using Json;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Ratings.GlobalMission
{
    public class GetGlobalMissionRatingCmd : GameCmd<GetGlobalMissionRatingCmd.Input, RatingOutput>
    {
        public GetGlobalMissionRatingCmd(int league, int count, int? globalMissionPrototype = null)
        {   
            Init("Rating.GetGlobalMissionRating", new Input {GlobalMissionPrototypeId = globalMissionPrototype, League = league, Count = count});
        }

        protected override void OnOk(RatingOutput result)
        {
            AppModel.Ratings.Update(RatingPeriod.AllTime, result);
        }

        public class Input
        {
            [Json("i")] public int? GlobalMissionPrototypeId;
            [Json("l")] public int League;
            [Json("c")] public int Count;
        }
    }
}

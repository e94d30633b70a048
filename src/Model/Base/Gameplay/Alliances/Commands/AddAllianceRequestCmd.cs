using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    /// <summary>
    /// The server either records a pending request (r) or, for an alliance that admits at once,
    /// returns a membership (m).
    /// </summary>
    public class AddAllianceRequestCmd : GameCmd<AddAllianceRequestCmd.Input, AddAllianceRequestCmd.Output>
    {
        private readonly long _allianceId;

        public AddAllianceRequestCmd(long allianceId)
        {
            _allianceId = allianceId;
            EventCategory = EventCategory.Alliance;

            // Throws here if no AllianceNote is cached for the alliance, because the segment comes
            // from the note.
            Init("Alliance.AddRequest", new Input {AllianceId = allianceId})
                .SetSegment(AppModel.AllianceNotes[allianceId].SegmentId);
        }

        protected override void OnOk(Output result)
        {
            using(var user = AppModel.EditUser())
            {
                if(result.AllianceRequest != null)
                {
                    user.Alliance.AddUserRequest(result.AllianceRequest);
                }
                
                if(result.AllianceMember != null)
                {
                    // Joined at once: the user is set as a Recruit and the alliance is loaded
                    // through RefreshAlliance.
                    user.Alliance.UserAllianceId = _allianceId;
                    user.Alliance.UserRankId = AllianceMemberRankId.Recruit;
                    user.Alliance.RefreshAlliance();
                }
            }
        }

        public class Input
        {
            [JsonAttribute("a")]
            public long AllianceId;
        }

        public class Output
        {
            [JsonAttribute("r")]
            public UserAllianceRequest AllianceRequest;
            [JsonAttribute("m")]
            public AllianceMember AllianceMember;
        }
    }
}

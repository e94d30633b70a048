using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    /// <summary>
    /// Routed to the current user's segment, so that user's note must be cached or the constructor
    /// throws.
    /// </summary>
    public class AllianceRenameCmd : UserCmdNoResult<AllianceRenameCmd.Input>
    {
        public AllianceRenameCmd(long allianceId, string name, string shortName)
        {
            EventCategory = EventCategory.Alliance;
            Init("Alliance.Rename", new Input
                        {
                            AllianceId = allianceId,
                            NewName = name,
                            NewShortName = shortName
                        }).SetSegment(AppModel.UserNotes[AppModel.UserId].SegmentId);
        }

        /// <summary>
        /// Nothing is applied locally after a rename.
        /// </summary>
        protected override void OnOkPartial()
        {
        }

        public class Input
        {
            [JsonAttribute("i")]
            public long AllianceId;
            [JsonAttribute("n")]
            public string NewName;
            [JsonAttribute("s")]
            public string NewShortName;
        }
    }
}

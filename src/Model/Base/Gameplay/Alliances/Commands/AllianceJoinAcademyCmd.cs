using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Network.GameServer;
using Json;
using Assets.Model.Base.Common.Analytics;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    /// <summary>
    /// Joins a chosen alliance's academy, routed by the note's segment.
    /// </summary>
    public class AllianceJoinAcademyCmd : GameCmdNoResult<AllianceJoinAcademyCmd.Input>
    {
        public AllianceJoinAcademyCmd(AllianceNote note)
        {
            EventCategory = EventCategory.Alliance;
            Init("Alliance.JoinAcademy",
                new Input
                {
                    AllianceId = note.Id,
                })
                .SetSegment(note.SegmentId);
        }

        protected override void OnOk()
        {
            AppModel.Advertising.ReportJoinOrCreateAlliance();
        }

        public class Input
        {
            [JsonAttribute("i")]
            public long AllianceId;
        }
    }
}

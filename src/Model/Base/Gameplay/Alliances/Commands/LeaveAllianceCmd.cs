/*
 * Leaves an alliance on that alliance's segment. For a leader, the response carries a
 * DeletionTime, and the local alliance is marked as being deleted instead of cleared. For any
 * other member, the alliance id and rank are set to null.
 */
using System;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class LeaveAllianceCmd : GameCmd<long, LeaveAllianceCmd.Output>
    {
        public LeaveAllianceCmd(long allianceId)
        {
            EventCategory = EventCategory.Alliance;
            // The segment comes from the cached alliance note, which must exist when the command
            // is constructed.
            Init("LeaveAlliance", allianceId).SetSegment(AppModel.AllianceNotes[allianceId].SegmentId);
        }

        protected override void OnOk(Output result)
        {
            using (UserEditContext u = AppModel.EditUser())
            {
                if (u.Alliance.UserRankId == AllianceMemberRankId.Leader && u.Alliance.UserRankId.HasValue)
                {
                    u.Alliance.DeletionInProgress = true;
                    u.Alliance.DeletionTime = result.DeletionTime;
                    u.Alliance.OnChanged.Enqueue();
                }
                else
                {
                    u.Alliance.UserAllianceId = null;
                    u.Alliance.UserRankId = null;
                }
            }
        }

        public class Output
        {
            [Json("t")]
            public DateTime DeletionTime;
        }
    }
}

/*
 * Cancels a pending alliance deletion on the alliance's segment. On success, it clears the local
 * deletion flag and deletion time and queues a change notification.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class CancelDeleteAllianceCmd : GameCmd<long, Void>
    {
        public CancelDeleteAllianceCmd(long allianceId)
        {
            EventCategory = EventCategory.Alliance;
            // The segment is read from the cached alliance note at construction, so that note must
            // already be in AppModel.AllianceNotes.
            Init("CancelDeleteAlliance", allianceId).SetSegment(AppModel.AllianceNotes[allianceId].SegmentId);
        }

        protected override void OnOk(Void result)
        {
            using (UserEditContext u = AppModel.EditUser())
            {
                u.Alliance.DeletionInProgress = false;
                u.Alliance.DeletionTime = null;
                u.Alliance.OnChanged.Enqueue();
            }
        }
    }
}

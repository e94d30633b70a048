using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.Towers.Commands {
    public class ReturnTowerAttackingUnitsCmd : GameCmdNoResult<ReturnTowerAttackingUnitsCmd.Input> {
        public ReturnTowerAttackingUnitsCmd(long towerId) {
            EventCategory = EventCategory.Units;
            var segmentId = AppModel.LocationNotes[towerId].SegmentId;
            Init("ReturnTowerAttackingUnits", new Input { TowerId = towerId }).SetSegment(segmentId);
        }

        protected override void OnOk() {
        }

        public class Input {
            [Json("t")] public long TowerId;
        }
    }
}

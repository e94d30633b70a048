using System.Collections.Generic;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.Towers.Commands {
    public class MutateTroopsCmd : GameCmd<MutateTroopsCmd.Input, MutateTroopsCmd.Output> {
        private readonly long _towerId;

        public MutateTroopsCmd(long towerId, Troops.Troops troops) {
            _towerId = towerId;
            LocationNote note = AppModel.LocationNotes[towerId];
            EventCategory = EventCategory.Locations;
            Init("MutateTroops", new Input {
                TowerId = towerId,
                Troops = troops
            }).SetSegment(note.SegmentId);
        }

        protected override void OnOk(Output result) {
            using (UserEditContext user = AppModel.EditUser()) {
                Location location = user.Locations[_towerId];
                LocationTowerData towerData = location.GameData.TowerData;
                towerData.Antigen -= result.AntigenUsed;
                (towerData.AntigenMutationHistory ?? (towerData.AntigenMutationHistory = new List<AntigenMutation>())).Add(result.Mutation);

                Unit unit = user.Units.FindInSectorUnit(user.Id, -location.Id);
                if (unit != null) unit.TroopsPayload.Troops = result.ChangedTroops;
                unit = user.Locations.FindInSectorUnit(location, AppModel.UserId, -location.Id);
                if (unit != null) unit.TroopsPayload.Troops = result.ChangedTroops;

                user.Notifications.TroopsMutated();
            }
        }

        public class Input {
            [Json("l")] public long TowerId;
            [Json("t")] public Troops.Troops Troops;
        }

        public class Output {
            [Json("a")] public double AntigenUsed;
            [Json("t")] public Troops.Troops ChangedTroops;
            [Json("m")] public AntigenMutation Mutation;
        }
    }
}

using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Alliances;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.Towers.Commands {
    public class BuyTowerUnitSlotCmd : UserEditCmd<BuyTowerUnitSlotCmd.BuyTowerSlotDto, BuyTowerUnitSlotCmd.BuyTowerSlotResultDto> {
        private UserRef<Location> _location;
        private Resources _price;

        public BuyTowerUnitSlotCmd(UserRef<Location> location, int slotId) {
            _location = location;
            using (var user = AppModel.ReadUserOrUseCurrent()) {
                var tower = location.Get(user);
                Init("BuyTowerUnitSlot", new BuyTowerSlotDto {
                    SlotId = slotId,
                    TowerId = tower.Id
                });
            }
        }

        protected override void Validate(UserReadContext user, BuyTowerSlotDto input) {
            var features = AppModel.Settings.Features;
            var towerData = StaticData.Current.TowerData;
            var towerUnitSlotsByLevel = towerData.TowerUnitSlotsByLevel;
            if (!features.DefenderLimitEnabled || towerUnitSlotsByLevel == null) {
                throw new ClientLogicException("Tower limits are not supported by application");
            }

            var location = _location.Get(user);
            var gameData = location.GameData;
            var towerGameData = gameData.TowerData;
            if (towerGameData == null) throw new ClientLogicException("Location is not a tower");

            if (gameData.OccupantAllianceId == null) {
                throw new ClientLogicException(ErrorCode.Location_TowerIsNotOccupied, "Tower is not occupied");
            }

            if (user.Alliance.UserAllianceId != gameData.OccupantAllianceId) {
                throw new ClientLogicException(ErrorCode.Location_TowerIsNotOccupied, "Tower is not occupied.");
            }

            var towerLevelId = towerGameData.Level - 1;
            if (towerLevelId < 0 || towerLevelId >= towerUnitSlotsByLevel.Length) {
                throw new ClientLogicException(ErrorCode.Location_TowerNoSlotsForCurrentTowerLevel, "No slots available for current tower level");
            }

            var unitSlotData = towerData.GetUnitSlot(towerLevelId, input.SlotId);
            if (unitSlotData == null || unitSlotData.IsPayFree()) {
                throw new ClientLogicException(ErrorCode.Location_TowerSlotNotFound, "Requested slot not found");
            }
            _price = unitSlotData.Price;

            var unitSlot = towerGameData.GetUnitSlot(input.SlotId);
            if (unitSlot == null) {
                throw new ClientLogicException(ErrorCode.Location_TowerSlotNotFound, "Tower slot not found");
            }

            if (unitSlot.Bought) {
                throw new ClientLogicException(ErrorCode.Location_TowerSlotIsAlreadyBought, "Slot is already bought");
            }

            if (!user.Resources.IsEnough(_price)) {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
            }
        }

        protected override void PreEdit(UserEditContext user, BuyTowerSlotDto input) {
            var location = _location.Get(user);
            var unitSlot = location.GameData.TowerData.GetUnitSlot(input.SlotId);
            unitSlot.Bought = true;

            user.Resources.Substract(_price);
            user.Locations.LocationsChanged.Enqueue();
        }

        protected override void Edit(UserEditContext user, BuyTowerSlotDto input, BuyTowerSlotResultDto output) {
            if (_price.NotEquals(output.Price)) {
                user.Resources.Add(_price);
                user.Resources.Substract(output.Price);
            }
        }

        protected override bool Undo(UserEditContext user, BuyTowerSlotDto input) {
            user.Resources.Add(_price);
            var location = _location.Get(user);
            var unitSlot = location.GameData.TowerData.GetUnitSlot(input.SlotId);
            unitSlot.Bought = false;
            user.Locations.LocationsChanged.Enqueue();
            return false;
        }

        public class BuyTowerSlotDto {
            [Json("i")] public long TowerId;
            [Json("s")] public int SlotId;
        }

        public class BuyTowerSlotResultDto {
            [Json("p")] public Resources Price;
        }
    }
}

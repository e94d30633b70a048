using System;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.Towers.Commands {
    public class ContributeResourcesCmd : UserEditCmd<ContributeResourcesCmd.Input, Resources> {
        private static readonly ILog Log = LogManager.GetLogger((System.Reflection.MethodBase.GetCurrentMethod().DeclaringType));

        public ContributeResourcesCmd(long towerId, Resources resources) {
            EventCategory = EventCategory.Locations;
            Init("ContributeResources", new Input { TowerId = towerId, Resources = resources });
        }

        protected override void Validate(UserReadContext user, Input input) {
            if (!user.Resources.IsEnough(input.Resources))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");

            var res = input.Resources;
            if ((res.Capacity() <= 0) || (res.Biochips > 0) || (res.BlackCrystals > 0) ||
                ((res.GoldMoney > 0) && Math.Abs(res.Capacity() - res.GoldMoney) > Double.Epsilon) ||
                ((Math.Abs(res.Uranium - res.Titanite) > Double.Epsilon) ||
                (Math.Abs(res.Uranium - res.Money) > Double.Epsilon))
            ) {
                throw new ClientLogicException(ErrorCode.Generic_WrongResources, "Wrong resources");
            }

            if (!user.Alliance.UserInAlliance || user.Alliance.UserRankId == AllianceMemberRankId.Invited)
                throw new ClientLogicException(ErrorCode.Location_UserIsNotInAlliance, "User is not in alliance");

            if (user.Alliance.UserRankId != AllianceMemberRankId.Leader &&
                user.Alliance.UserJoinDate != null &&
                (user.Normalization.Time - user.Alliance.UserJoinDate.Value).TotalDays < 7
            ) {
                throw new ClientLogicException(ErrorCode.Location_NotEnoughTimeInAllianceToContributeResources,
                   "User is not enough time in alliance");
            }

            if (Math.Abs(res.GoldMoney) < Double.Epsilon && (user.Alliance.TowerUpdatesToday >= user.Locations.GetTowerUpdateLimit())) {
                throw new ClientLogicException(ErrorCode.Location_ExceedDailyLimitForTowerUpdates, "Tower upgrade limit exceeded");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input) {
            if (Math.Abs(input.Resources.GoldMoney) < Double.Epsilon)
                user.Alliance.TowerUpdatesToday++;

            user.Resources.Substract(input.Resources);
        }


        protected override void Edit(UserEditContext user, Input input, Resources resources) {
            var features = AppModel.Settings.Features;
            if (input.Resources.NotEquals(resources)) {
                user.Resources.Add(input.Resources.Clone().Substract(resources));
                input.Resources = resources.Clone();
            }

            var location = user.Locations[input.TowerId];
            if (location == null) {
                Log.Error("ContributeResourcesCmd: Location do not fineded");
                return;
            }
            var locationTowerData = location.GameData.TowerData;
            if (input.Resources.GoldMoney > 0) {
                var price = GetGoldUpgradePrice(locationTowerData);
                if (input.Resources.GoldMoney < price) {
                    user.Resources.Add(input.Resources);
                } else {
                    var extra = input.Resources.GoldMoney - price;
                    if (extra > 0) user.Resources.Add(Resources.FromGoldMoney(extra));
                    input.Resources.GoldMoney = price;

                    locationTowerData.Resources = new Resources();
                    locationTowerData.Level++;
                    if (features.DefenderLimitEnabled)
                        locationTowerData.UpgradeUnitSlotsToCurrentLevel();
                    locationTowerData.AddResourcesHistory(new ResourceTransfer {
                        Date = AppModel.ServerTime.UtcNow,
                        UserId = user.Id,
                        Resources = input.Resources.Clone()
                    });
                    user.Notifications.ResourcesSentOnTower(input.TowerId, input.Resources.Clone());
                }
            } else {
                var price = GetResourcesUpgradePrice(locationTowerData);

                if (!locationTowerData.Resources.Clone().Add(input.Resources).CanSubstract(price)) {
                    locationTowerData.Resources.Add(input.Resources);
                    locationTowerData.AddResourcesHistory(new ResourceTransfer {
                        Date = AppModel.ServerTime.UtcNow,
                        UserId = user.Id,
                        Resources = input.Resources.Clone()
                    });
                    user.Notifications.ResourcesSentOnTower(input.TowerId, input.Resources.Clone());
                } else {
                    locationTowerData.Resources.Add(input.Resources);
                    locationTowerData.Level++;
                    if (features.DefenderLimitEnabled)
                        locationTowerData.UpgradeUnitSlotsToCurrentLevel();
                    locationTowerData.Resources.Substract(price);

                    if (locationTowerData.Level == StaticData.Current.TowerData.MaximumTowerLevel && locationTowerData.Resources.GetAny() > 0) {
                        input.Resources.Substract(locationTowerData.Resources);
                        user.Resources.Add(locationTowerData.Resources);
                        locationTowerData.Resources = new Resources();
                    }
                    locationTowerData.AddResourcesHistory(new ResourceTransfer {
                        Date = AppModel.ServerTime.UtcNow,
                        UserId = user.Id,
                        Resources = input.Resources.Clone()
                    });
                    user.Notifications.ResourcesSentOnTower(input.TowerId, input.Resources.Clone());
                }
            }

            AppModel.LocationNotes.Update(location);
            
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Resources output) {
            Edit(user, input, output);
        }

        protected override bool Undo(UserEditContext user, Input input) {
            if (Math.Abs(input.Resources.GoldMoney) < Double.Epsilon)
                user.Alliance.TowerUpdatesToday--;

            user.Resources.Add(input.Resources);
            return false;
        }

        private static Resources GetResourcesUpgradePrice(LocationTowerData towerData) {
            var resources = StaticData.Current.TowerData.UpgradePrice[towerData.Level - 1];
            return Resources.FromTUM(resources.Titanite, resources.Uranium, resources.Money);
        }

        public static double GetGoldUpgradePrice(LocationTowerData towerData) {
            var resources = StaticData.Current.TowerData.UpgradePrice[towerData.Level - 1];
            var price = resources.GoldMoney - towerData.Resources.Capacity() / (resources.Capacity() - resources.GoldMoney) * resources.GoldMoney;
            return price < 5000 ? 5000 : price;
        }

        public class Input {
            [Json("t")] public long TowerId;
            [Json("r")] public Resources Resources;
        }
    }
}

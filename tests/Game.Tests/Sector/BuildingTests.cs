using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.ResourcesConversion;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Xunit;
using static Game.Tests.Sector.Server;

namespace Game.Tests.Sector
{
    /// <summary>J11-J16: the sector's buildings and what is built, repaired, sped up, researched and converted there (issue 23).</summary>
    public class BuildingTests
    {
        private static UserRef<SceneObject> Building(int typeId)
        {
            using (var user = AppModel.ReadUser()) return new UserRef<SceneObject>(user, user.Sector.GetBuildingByType(typeId));
        }

        [Fact]
        public void J11_EverySectorBuildingStandsOnASlotOfItsKind()
        {
            Play(() =>
            {
                using (var user = AppModel.ReadUser())
                {
                    foreach (var slot in StaticData.Current.SlotData.Slots)
                    {
                        var building = user.Sector.GetBuildingOnSlot(slot.Id);
                        if (building != null) Assert.Equal(slot.KindId, building.Type.BuildingInfo.SlotKind);
                    }
                    Assert.All(new[] { 110, 127, 138, 149, 150, 151, 152 }, t => Assert.NotNull(user.Sector.GetBuildingByType(t)));
                }
            });
        }

        [Fact]
        public void J12_TheFreeStandardSlotTakesANewBuildingAndAWorkerIsHired()
        {
            Play(() =>
            {
                var arsenal = StaticData.GetObjectType(139);
                using (var user = AppModel.ReadUser()) Assert.Contains(arsenal, user.Buying.ShopTabs[0]);
                Exec(new BuyBuildingCmd(arsenal, 4));
                Exec(new BuyConstructionWorkerCmd());
                using (var user = AppModel.ReadUser())
                {
                    var built = user.Sector.GetBuildingOnSlot(4);
                    Assert.True(built.Id > 0 && built.ConstructionInfo.IsInProgress);
                    Assert.Equal(built.ConstructionInfo.ConstructionStartTime.Value.AddSeconds(60), built.ConstructionInfo.ConstructionFinishTime.Value, System.TimeSpan.FromSeconds(1));
                    Assert.Equal(3, user.ConstructionData.ConstructionWorkersCount);
                    Assert.Equal(300, user.Resources.Raw.GoldMoney);
                }
            });
        }

        [Fact]
        public void J13_TheBrokenTurretIsRepairedForItsLevelsTime()
        {
            Play(() =>
            {
                Exec(new RepairBuildingCmd(Building(122)));
                double metal;
                using (var user = AppModel.ReadUser())
                {
                    var info = user.Sector.GetBuildingByType(122).ConstructionInfo;
                    Assert.Equal(120, (info.ConstructionFinishTime.Value - info.ConstructionStartTime.Value).TotalSeconds, 0);
                    metal = user.Resources.Raw.Money;
                }
                // A cancelled upgrade gives back four fifths of its price (the warehouse's third level: 1800).
                var warehouse = Building(108);
                Exec(new UpgradeBuildingCmd(warehouse));
                Exec(new CancelBuyCmd(warehouse));
                using (var user = AppModel.ReadUser()) Assert.InRange(user.Resources.Raw.Money, metal - 361, metal - 359);
            });
        }

        [Fact]
        public void J14_AnUpgradeIsSpedUpWithAnOwnedBoostItem()
        {
            Play(() =>
            {
                var warehouse = Building(108);
                Exec(new UpgradeBuildingCmd(warehouse));
                Exec(new BuyBuildingBoostCmd(warehouse, 302));
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(0, user.BlackMarket.GetItemsCount(302));
                    Assert.Equal(500, user.Resources.Raw.GoldMoney);
                }
            });
        }

        [Fact]
        public void J15_ResearchStartsAndADrawingPartIsBought()
        {
            Play(() =>
            {
                Assert.Contains(StaticData.Current.TechnologyTreeData, e => e.TypeId == 1051);
                UserRef<SceneObject> parade;
                using (var user = AppModel.ReadUser()) parade = new UserRef<SceneObject>(user, user.Technologies[1051]);
                Exec(new BuyTechnologyCmd(parade));
                Exec(new BuyBlackMarketOfferCmd(1151, 0));
                using (var user = AppModel.ReadUser())
                {
                    var tech = user.Technologies[1051];
                    Assert.True(tech.Id > 0 && tech.ConstructionInfo.IsInProgress);
                    Assert.Equal(1, user.Drawings.GetDrawingForTechnology(1051).DrawingInfo.PartsCollected);
                    Assert.Equal(490, user.Resources.Raw.GoldMoney);
                }
            });
        }

        [Fact]
        public void J16_TheInstantConversionGivesBiochipsAndATimedOneRuns()
        {
            Play(() =>
            {
                Exec(new StartResourceConversionJobCmd(100, 1));
                Exec(new StartResourceConversionJobCmd(101, 1));
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(1100, user.Resources.Raw.Biochips);
                    Assert.Equal(2000, user.Resources.Raw.Titanite, 0);
                    var job = user.ResourcesConversion.CurrentJob;
                    Assert.Equal(2, (job.ConversionFinishTime.Value - job.ConversionStartTime.Value).TotalHours, 3);
                }
            });
        }
    }
}

/*
 * Sector building tests that sign in through Play, run each command with Exec (which waits until
 * the server's reply is applied and fails on an error), then read the user inside short ReadUser
 * or EditUser scopes to check buildings, timers and resources. Building wraps a sector building in
 * the UserRef that building commands take. After a chain of commands, Rename is run so that later
 * reads see what the server stored rather than local edits. Tests that drive a form poll with
 * Main.Until, refreshing AppViewModel.RefreshQueue until the view state appears. The
 * refused-research test runs the command's start and undo steps directly, without executing it.
 */
using System.Linq;
using System.Reflection;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.AutoRefresh;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.ResourcesConversion;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Xunit;
using static Game.Tests.Sector.Server;

namespace Game.Tests.Sector
{
    /// <summary>J11-J16: the sector's buildings and what is built, repaired, sped up, researched and converted there, as the server stores it.</summary>
    public class BuildingTests
    {
        /// <summary>
        /// The read scope closes before the ref is used, so commands get a UserRef bound to that
        /// user and building instead of the scope itself.
        /// </summary>
        private static UserRef<SceneObject> Building(int typeId)
        {
            using (var user = AppModel.ReadUser()) return new UserRef<SceneObject>(user, user.Sector.GetBuildingByType(typeId));
        }

        /// <summary>The rename (50 gold) hands back the stored user, so what follows reads what the server stored.</summary>
        private static void Rename()
        {
            Exec(new SetSectorNameCmd("Northwind", true));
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
                        // Empty slots are skipped; only a slot that holds a building is checked
                        // against that building's slot kind.
                        if (building != null) Assert.Equal(slot.KindId, building.Type.BuildingInfo.SlotKind);
                    }
                    // The starting sector must hold a building of each of these types, whether or
                    // not the slot loop reached it.
                    Assert.All(new[] { 110, 127, 138, 149, 150, 151, 152 }, t => Assert.NotNull(user.Sector.GetBuildingByType(t)));
                }
                // The uranium mine's stock, collected, goes out with the next request and stands in the stored account.
                Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Resources.ResourcesLimit.Uranium > 0; });
                double uranium;
                // An edit scope is needed because the click collects the stock and changes the
                // user's resources locally.
                using (var user = AppModel.EditUser())
                {
                    Assert.True(user.Sector.TryClickResourceBuilding(user.Sector.Buildings.Single(b => b.Id == 4)));
                    // This is the local value just after the collection; the refresh below must
                    // bring back the same amount from the server.
                    uranium = user.Resources.Raw.Uranium;
                }
                // Forces the next AutoRefresh to bring back the full state, so the check reads the
                // stored uranium; the range allows one unit of drift either way.
                AppModel.ServerRequestResponse.SetFullRefresh();
                Main.Execute(new AutoRefreshCmd());
                using (var user = AppModel.ReadUser()) Assert.InRange(user.Resources.Raw.Uranium, uranium - 1, uranium + 1);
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
                // Without the rename, the reads below could see local edits that the server never
                // confirmed.
                Rename();
                UserRef<SceneObject> arsenalRef;
                using (var user = AppModel.ReadUser())
                {
                    var built = user.Sector.GetBuildingOnSlot(4);
                    Assert.True(built.Id > 0 && built.ConstructionInfo.IsInProgress);
                    // The arsenal builds in 60 seconds; one second of tolerance covers the gap
                    // between the start and finish stamps.
                    Assert.Equal(built.ConstructionInfo.ConstructionStartTime.Value.AddSeconds(60), built.ConstructionInfo.ConstructionFinishTime.Value, System.TimeSpan.FromSeconds(1));
                    Assert.Equal(3, user.ConstructionData.ConstructionWorkersCount);
                    Assert.Equal(250, user.Resources.Raw.GoldMoney);
                    Assert.InRange(user.Resources.Raw.Uranium, 4900, 4901);
                    // The ref outlives the read scope because the info tab uses it after the scope
                    // closes.
                    arsenalRef = new UserRef<SceneObject>(user, built);
                }
                // The plot, opened again, shows the construction, whose Cancel takes the building off.
                var tab = new BuildingInfoTabContext(true);
                tab.Set(arsenalRef, 4);
                ((IContext)tab).Enable();
                // Each pass refreshes the enabled contexts once, and the loop stops when the
                // upgrade panel shows both its progress bar and its Cancel button.
                Main.Until(() => AppViewModel.RefreshQueue.TryRefresh() && tab.Upgrade.ProgressVisibility.Value && tab.Upgrade.CancelVisibility.Value);
                tab.Upgrade.OnCancelClick();
                // The cancel goes to the server, so this waits until the reply removes the
                // building from slot 4.
                Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Sector.GetBuildingOnSlot(4) == null; });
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
                    // The repair lasts 120 seconds, compared at zero decimal places.
                    Assert.Equal(120, (info.ConstructionFinishTime.Value - info.ConstructionStartTime.Value).TotalSeconds, 0);
                    metal = user.Resources.Raw.Money;
                }
                // A cancelled upgrade gives back four fifths of its price (the warehouse's third level: 1800).
                var warehouse = Building(108);
                Exec(new UpgradeBuildingCmd(warehouse));
                Exec(new CancelBuyCmd(warehouse));
                Rename();
                using (var user = AppModel.ReadUser())
                {
                    // The net loss is 1800 less the 1440 refunded (four fifths), which is 360; the
                    // range allows one unit either way.
                    Assert.InRange(user.Resources.Raw.Money, metal - 361, metal - 359);
                    Assert.False(user.Sector.GetBuildingByType(108).InProgress);
                    var info = user.Sector.GetBuildingByType(122).ConstructionInfo;
                    // Cancelling the warehouse upgrade leaves the turret's repair timer as it was.
                    Assert.Equal(120, (info.ConstructionFinishTime.Value - info.ConstructionStartTime.Value).TotalSeconds, 0);
                }
            });
        }

        [Fact]
        public void J13_ARobotIsUpgradedOnceForThePriceDifferenceAndKeepsItsId()
        {
            Play(() =>
            {
                double metal;
                using (var user = AppModel.ReadUser()) metal = user.Resources.Raw.Money;
                Exec(new UpgradeRobotCmd(Building(506), 507));
                Rename();
                using (var user = AppModel.ReadUser())
                {
                    var robot = user.Sector.GetBuildingOnSlot(19);
                    // The robot keeps its object id 18 and only its type changes to 507.
                    Assert.Equal(new[] { 18L, 507 }, new[] { robot.Id, robot.TypeId });
                    Assert.True(robot.ConstructionInfo.IsInProgress);
                    // The combat robot's first level (2000) less the guard robot's third (900).
                    Assert.InRange(user.Resources.Raw.Money, metal - 1101, metal - 1099);
                }
            });
        }

        [Fact]
        public void J14_AnUpgradeIsSpedUpWithAnOwnedBoostItem()
        {
            Play(() =>
            {
                var warehouse = Building(108);
                Exec(new UpgradeBuildingCmd(warehouse));
                // The warehouse is sped up with owned item 302 rather than gold.
                Exec(new BuyBuildingBoostCmd(warehouse, 302));
                // The senate's upgrade ends now for the gold its time left costs (9 minutes: the least price, 1).
                var senate = Building(100);
                Exec(new UpgradeBuildingCmd(senate));
                Exec(new BuyBuildingBoostCmd(senate));
                Rename();
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(0, user.BlackMarket.GetItemsCount(302));
                    // By this point gold reflects the rename's 50 and the senate boost's 1; the
                    // item boost cost no gold.
                    Assert.Equal(449, user.Resources.Raw.GoldMoney);
                    var info = user.Sector.GetBuildingByType(108).ConstructionInfo;
                    // The item shortens the warehouse upgrade without ending it, so the time left,
                    // measured against the local clock, falls in this range.
                    Assert.InRange((info.ConstructionFinishTime.Value - System.DateTime.UtcNow).TotalSeconds, 200, 241);
                    Assert.Equal(3, user.Sector.GetBuildingByType(100).Level);
                }
            });
        }

        [Fact]
        public void J15_ResearchStartsAndADrawingPartIsBought()
        {
            Play(() =>
            {
                // The research must be in the static technology tree, or the lookup below has
                // nothing to buy.
                Assert.Contains(StaticData.Current.TechnologyTreeData, e => e.TypeId == 1051);
                UserRef<SceneObject> parade;
                using (var user = AppModel.ReadUser()) parade = new UserRef<SceneObject>(user, user.Technologies[1051]);
                Exec(new BuyTechnologyCmd(parade));
                // Buys black market offer 1151 at index 0, which adds one drawing part for
                // technology 1051.
                Exec(new BuyBlackMarketOfferCmd(1151, 0));
                using (var user = AppModel.ReadUser())
                {
                    var tech = user.Technologies[1051];
                    Assert.True(tech.Id > 0 && tech.ConstructionInfo.IsInProgress);
                    Assert.Equal(1, user.Drawings.GetDrawingForTechnology(1051).DrawingInfo.PartsCollected);
                    Assert.Equal(20, user.Resources.Raw.BlackCrystals);
                }
            });
        }

        /// <summary>J15: a research the server refuses is undone, as UserEditCmdQueue.UndoCommands does, and its price comes back.</summary>
        [Fact]
        public void J15_ARefusedResearchGivesItsPriceBack()
        {
            // Uses Main.Run and Main.SignIn instead of Play, because the command is never sent and
            // no server reply takes part.
            Main.Run(() =>
            {
                Main.SignIn();
                UserRef<SceneObject> parade;
                using (var user = AppModel.ReadUser()) parade = new UserRef<SceneObject>(user, user.Technologies[1051]);
                var buy = new BuyTechnologyCmd(parade);
                // OnStarting is non-public and declared on the generic UserEditCmd base, so it is
                // looked up there by reflection; it takes the price from the local user.
                var start = typeof(UserEditCmd<BuyCmd.Input, BuyCmd.Output>).GetMethod("OnStarting", BindingFlags.Instance | BindingFlags.NonPublic);
                // The start step edits the user, so it runs inside an edit scope.
                using (AppModel.EditUser()) start.Invoke(buy, null);
                // The research costs 200, so money drops from 20000 to 19800.
                using (var user = AppModel.ReadUser()) Assert.Equal(19800, user.Resources.Raw.Money);
                // UndoImpl is reached through the explicit IUserEditCmdQueueable interface and
                // also needs an edit scope.
                using (AppModel.EditUser()) ((IUserEditCmdQueueable)buy).UndoImpl();
                using (var user = AppModel.ReadUser()) Assert.Equal(20000, user.Resources.Raw.Money);
            });
        }

        [Fact]
        public void J16_TheInstantConversionGivesBiochipsAndATimedOneRuns()
        {
            Play(() =>
            {
                // Conversion 100 is instant and conversion 101 runs on a timer; each is started
                // once.
                Exec(new StartResourceConversionJobCmd(100, 1));
                Exec(new StartResourceConversionJobCmd(101, 1));
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(1100, user.Resources.Raw.Biochips);
                    // Titanite is compared at zero decimal places.
                    Assert.Equal(2000, user.Resources.Raw.Titanite, 0);
                    var job = user.ResourcesConversion.CurrentJob;
                    // The timed job lasts two hours, compared to three decimal places.
                    Assert.Equal(2, (job.ConversionFinishTime.Value - job.ConversionStartTime.Value).TotalHours, 3);
                }
            });
        }
    }
}

/*
 * Exercises the map features through the game's commands and view-model contexts. Most tests run
 * their body inside Commands.AtServer, send commands with Commands.Ok and assert on its result,
 * then read what the commands left in AppModel. Reads go through AppModel.ReadUser and changes
 * through AppModel.EditUser, each in a using block, so no context is held open while the next
 * command runs. Several tests clear the cached locations and fetch them again, so the asserted
 * values come from the fresh reply and not from the local copy the first command updated. The
 * tower tests first wait until the user has an alliance, and the last test needs no commands: it
 * builds a bare Unity map hierarchy and checks the scroll controller's position.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.AutoRefresh;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Mines;
using Assets.Model.Base.Gameplay.Locations.Towers.Commands;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.Emitters.EmmiterUnits;
using Assets.ViewModel.Base.Forms.SideMissions;
using Assets.Views.NGUI.Controls.MainScene.Map;
using Assets.Views.NGUI.Controls.MainScene.Map.Controls;
using Assets.Views.NGUI.Extensions.Cameras;
using UnityEngine;
using Xunit;
using Resources = Assets.Model.Base.Gameplay.Common.Resources;

namespace Game.Tests.Map
{
    /// <summary>J29-J34 against the server stand-in: the map, another player's sector, mines, raids, teleport, towers.</summary>
    public class MapTests
    {
        [Fact]
        public void J29_TowerNumberGoesToTheTowerAndTheMapShowsItsNeighbours()
        {
            Commands.AtServer(() =>
            {
                int[] shown = null;
                // Set takes the callback that receives the resolved x and y; shown stays null
                // until that callback fires, which is what the wait below polls for.
                var keypad = new MapPosContext().Set((x, y) => shown = new[] { x, y });
                // The keypad is opened and switched to tower-number entry first, so the digits
                // that follow are read as a tower number.
                keypad.OnShowHide();
                keypad.OnEnterTowerIndex();
                // The digits 3, 0, 0, 2 enter tower 3002; applying them resolves to sector (124,
                // 80).
                keypad.OnClick3(); keypad.OnClick0(); keypad.OnClick0(); keypad.OnClick2();
                keypad.OnApply();
                // The position comes back only through the callback, so the test waits for it
                // instead of asserting straight after OnApply.
                Main.Until(() => shown != null);
                Assert.Equal(new[] { 124, 80 }, shown);

                // 7777 is an id no location has: the command still succeeds, and the missing
                // location shows only as a null Dto in its reply.
                var unknown = new GetLocationPositionCmd(7777);
                Assert.True(Commands.Ok(unknown));
                Assert.Null(unknown.Response.Dto);

                // The rectangle spans x 110 to 131 and y 74 to 95, 22 by 22 sectors; it covers
                // (124, 80) and the sector of player 2001 at (122, 84), whose note and whose mine
                // 3001 are checked next.
                Assert.True(Commands.Ok(new GetMapCmd(new MapRect { X1 = 110, Y1 = 74, X2 = 131, Y2 = 95 })));
                Assert.Equal("Outpost", AppModel.UserNotes[2001].SectorName);
                Assert.NotNull(AppModel.LocationNotes.GetMineById(3001));
            });
        }

        [Fact]
        public void J30_AnotherPlayersSectorGetsANoteAndAnInvitation()
        {
            Commands.AtServer(() =>
            {
                // Fetches player 2001's note, so its MapPos and the favourite checks below have
                // data to work on.
                Assert.True(Commands.Ok(new UserGetNotesCmd(new List<long> { 2001 })));
                Assert.Equal(new MapPos(122, 84), AppModel.UserNotes[2001].MapPos);
                using (var user = AppModel.EditUser())
                {
                    // A robbery is open to the player (TroopsSendingHelper.CheckAndOpenRobbery asks for one left).
                    Assert.True(user.Units.RobberyCounter > 0);
                    // ...and an order may carry troops: the troops form's kind buttons select up to this consumption.
                    Assert.True(user.Units.GetTroopsLimitConsumption(2001) > 0);
                    Assert.True(user.KnownUsers.CanAddFavoriteUser(2001));
                    // The comment "farm" is stored together with the Robbery mark; the read after
                    // the invitation checks it is still there.
                    user.KnownUsers.MarkFavoriteUser(user, 2001, FavoriteUserTypeId.Robbery, "farm");
                }

                // The player leads the Northern Guard: its invitation goes to the other player.
                Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance; });
                // Sending an invitation needs the alliance, which is why the test waits for
                // HasAlliance before this command.
                Assert.True(Commands.Ok(new AllianceInviteUserCmd(2001)));
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal("farm", user.KnownUsers.GetFavoriteUser(2001).Comment);
                    // The invitation must name both the invited player and the current user as
                    // inviter; a match on the invited id alone is not enough.
                    Assert.Contains(user.Alliance.Membership.Invitations, i => i.UserId == 2001 && i.InviterUserId == AppModel.UserId);
                }
            });
        }

        /// <summary>The player card, as the sector menu shows it.</summary>
        private class Card : UserNoteContext
        {
            /// <summary>
            /// Set must come before Refresh, because Refresh fills the card for whichever user was
            /// set last.
            /// </summary>
            public void Show(long userId)
            {
                Set(userId);
                using (var user = AppModel.ReadUser()) Refresh(user);
            }
        }

        /// <summary>J30: another player's card while he is a favourite, then after he is taken off the favourites.</summary>
        [Fact]
        public void J30_CardStopsShowingARemovedFavourite()
        {
            Commands.AtServer(() =>
            {
                Assert.True(Commands.Ok(new UserGetNotesCmd(new List<long> { 2001 })));
                var card = new Card();
                // The order matters: the player is first marked for robbery, then the Removed mark
                // overwrites that, so the card is checked in both states.
                foreach (var type in new[] { FavoriteUserTypeId.Robbery, FavoriteUserTypeId.Removed })
                {
                    using (var user = AppModel.EditUser())
                        user.KnownUsers.MarkFavoriteUser(user, 2001, type, "farm");
                    card.Show(2001);
                    // For Robbery the card shows a favourite (true); after Removed it does not
                    // (false).
                    Assert.Equal(type != FavoriteUserTypeId.Removed, card.IsFavoriteUser.Value);
                }
            });
        }

        [Fact]
        public void J31_HeldMineIsCollectedOnceItHasMined()
        {
            Commands.AtServer(() =>
            {
                Assert.True(Commands.Ok(new GetOwnLocationsCmd(new List<long> { 3003 })));
                Location mine;
                // The location is taken out inside the read and kept after the context is closed,
                // so the collect commands can be given the object itself.
                using (var user = AppModel.ReadUser()) mine = user.Locations[3003];
                Assert.True(Commands.Ok(new CollectMineResourcesCmd(mine)));
                // A successful collection stamps LastCollectionTime on the same object the test
                // holds.
                Assert.NotNull(mine.GameData.MineData.LastCollectionTime);
                // Collected just now: nothing more until the mine's collection delay has passed.
                Assert.False(Commands.Ok(new CollectMineResourcesCmd(mine)));
            });
        }

        [Fact]
        public void J32_StoryRaidOfTheFirstStoryStandsOnTheRadar()
        {
            Commands.AtServer(() =>
            {
                // The radar checks below depend on story raids being switched on in the settings.
                Assert.True(AppModel.Settings.Features.StoryRaidsEnabled);
                Assert.True(Commands.Ok(new GetRadarLocationsCmd()));
                using (var user = AppModel.ReadUser())
                {
                    // Step 1 of story 1 stands on the map, its location type from the story's own types.
                    var story = user.Raids.Locations.First(l => l.StoryInfo != null);
                    // The first location that carries StoryInfo must belong to story 1 and be of
                    // the Attacking kind.
                    Assert.Equal(1, story.StoryInfo.StoryId);
                    Assert.Equal(RaidLocationKindId.Attacking, story.KindId);
                    // The side mission of that step is the story quest the radar's story map names; it starts as the form shows it.
                    Assert.True(SideMissionContext.GetCurrentStory(user, out var storyId, out var stepId));
                    Assert.Equal((1, 1), (storyId, stepId));
                }
                // The quest id is read in one context and the quest started after that context is
                // closed, so StartQuestCmd does not run inside an open read.
                var quest = 0;
                using (var user = AppModel.ReadUser()) quest = user.Quests.RaidStoryState.QuestId;
                Assert.True(Commands.Ok(new StartQuestCmd(quest)));
                using (var user = AppModel.ReadUser())
                    Assert.Equal(QuestStateId.InProgress, user.Quests.GetStateById(quest).StateId);
            });
        }

        /// <summary>J32: a story raid location the server sends again unchanged gives the same state hash.</summary>
        [Fact]
        public void J32_SameStoryRaidLocationGivesTheSameHash()
        {
            const string location = "{\"i\":2,\"t\":101,\"a\":\"2026-01-01T00:00:00Z\",\"f\":false,\"m\":{\"x\":117,\"y\":81},\"l\":1,\"s\":1,\"o\":0,\"c\":0,\"r\":{\"i\":1,\"s\":1}}";
            // The same JSON is parsed twice into two separate objects; equal hashes show that
            // CalcHash depends on the location's content and not on which instance it is.
            Assert.Equal(Json.JsonMain.FromJsonStr<RaidLocation>(location).CalcHash(), Json.JsonMain.FromJsonStr<RaidLocation>(location).CalcHash());
        }

        [Fact]
        public void J33_TeleportToAFreeSector()
        {
            Commands.AtServer(() =>
            {
                // Loads the map so the note of 2002 is known before it is used as the teleport
                // target.
                Assert.True(Commands.Ok(new GetMapCmd(new MapRect { X1 = 110, Y1 = 74, X2 = 131, Y2 = 95 })));
                var free = AppModel.UserNotes[2002];
                // 2002 must be a LandingZone sector, the free kind the teleport moves to.
                Assert.Equal(GlobalMapSectorsHelper.SectorOwnerType.LandingZone, GlobalMapSectorsHelper.GetSectorOwnerType(free));
                // The item is bought before teleporting; the check after the teleport shows the
                // SectorTeleport item is used up by it.
                Assert.True(Commands.Ok(new BuyBlackMarketItemCmd(1700)));
                // The teleport names the target note and its position; afterwards the player's map
                // records (118, 88) as the position it is changing to.
                Assert.True(Commands.Ok(new TeleportCmd(2002, free.MapPos)));
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(new MapPos(118, 88), user.Map.ChangingToMapPos);
                    // The teleport used is the one bought: it is gone from the player's items.
                    Assert.DoesNotContain(user.BlackMarket.BoughtItems, i => i.TypeId == BlackMarketItemId.SectorTeleport);
                }
            });
        }

        [Fact]
        public void J34_TowerGoesUpALevelWithTheLevelsPrice()
        {
            Commands.AtServer(() =>
            {
                Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance; });
                Assert.True(Commands.Ok(new GetOwnLocationsCmd(new List<long> { 3002 })));
                // Contributes 3000 of each of the three resources to tower 3002, which takes it
                // from its level to level 2.
                Assert.True(Commands.Ok(new ContributeResourcesCmd(3002, Resources.FromTUM(3000, 3000, 3000))));
                using (var user = AppModel.ReadUser())
                    Assert.Equal(2, user.Locations[3002].GameData.TowerData.Level);
                // The server keeps the new level.
                using (var user = AppModel.EditUser()) user.Locations.CachedLocations.Clear();
                // The cache was cleared just before, so this reload shows the level as the server
                // keeps it and not as the contribute command left it locally.
                Assert.True(Commands.Ok(new GetOwnLocationsCmd(new List<long> { 3002 })));
                using (var user = AppModel.ReadUser())
                    Assert.Equal(2, user.Locations[3002].GameData.TowerData.Level);
            });
        }

        [Fact]
        public void J34_GarrisonTabListsTheTowersSlotsAndTroops()
        {
            Commands.AtServer(() =>
            {
                Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance; });
                Assert.True(Commands.Ok(new GetOwnLocationsCmd(new List<long> { 9001 })));
                var garrison = new NordsEmitterUnitsTabContext();
                // The tab is given a reference pairing the user with tower 9001, taken while the
                // read context is open.
                using (var user = AppModel.ReadUser()) garrison.Set(new UserRef<Location>(user, user.Locations[9001]));
                ((IContext)garrison).Enable();
                // Each pass runs the refresh queue once; the tab's slot list fills only through
                // that refresh, so the loop runs until the list has entries.
                Main.Until(() => AppViewModel.RefreshQueue.TryRefresh() && garrison.UnitsSlotsList.Count > 0);
                // The tower's troops, its paid slot (for 50 gold), then its free slots: the player's troops, the deputy's, an empty one.
                Assert.Equal(new long[] { 45, 0, 20, 25, 0 }, garrison.UnitsSlotsList.Select(r => r.TroopsParameters.TroopsAmount.Value));
                // Only the second row, the paid slot, has a price (50); every other row costs 0.
                Assert.Equal(new[] { 0, 50, 0, 0, 0 }, garrison.UnitsSlotsList.Select(r => r.Price.Value));
            });
        }

        [Fact]
        public void J34_SentAntigenArrivesAtTheTargetLessItsPenalty()
        {
            Commands.AtServer(() =>
            {
                Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance; });
                Assert.True(Commands.Ok(new GetOwnLocationsCmd(new List<long> { 9001, 9002 })));
                UserRef<Location> north;
                using (var user = AppModel.ReadUser()) north = new UserRef<Location>(user, user.Locations[9001]);
                // Sends 30 antigen from tower 9001 to tower 9002.
                Assert.True(Commands.Ok(new SendAntigenCmd(north, 9002, 30)));
                // As the server keeps them: North gave 30, South got them less the first distance step's 5%.
                using (var user = AppModel.EditUser()) user.Locations.CachedLocations.Clear();
                Assert.True(Commands.Ok(new GetOwnLocationsCmd(new List<long> { 9001, 9002 })));
                using (var user = AppModel.ReadUser())
                {
                    // North had 120 before the transfer: 120 minus the 30 sent leaves 90.
                    Assert.Equal(90, user.Locations[9001].GameData.TowerData.Antigen);
                    // South started at 40 and gets the 30 less 5%: 30 × 0.95 = 28.5, so 68.5 in
                    // all.
                    Assert.Equal(40 + 28.5, user.Locations[9002].GameData.TowerData.Antigen);
                    // The single history entry records the 30 that was sent, not the 28.5 that
                    // arrived.
                    Assert.Equal(30, user.Locations[9002].GameData.TowerData.AntigenTransferHistory.Single().AntigenSent);
                }
            });
        }

        [Fact]
        public void J34_ABoughtUnitSlotIsChargedItsPriceOnce()
        {
            Commands.AtServer(() =>
            {
                Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance; });
                Assert.True(Commands.Ok(new GetOwnLocationsCmd(new List<long> { 9001 })));
                UserRef<Location> north;
                double gold;
                using (var user = AppModel.ReadUser())
                {
                    north = new UserRef<Location>(user, user.Locations[9001]);
                    // The gold is taken before the purchase so the charge can be checked as a
                    // difference.
                    gold = user.Resources.Raw.GoldMoney;
                }
                // Slot 11 is bought; its price is the 50 gold the garrison tab lists for the paid
                // slot.
                Assert.True(Commands.Ok(new BuyTowerUnitSlotCmd(north, 11)));
                using (var user = AppModel.EditUser()) user.Locations.CachedLocations.Clear();
                Assert.True(Commands.Ok(new GetOwnLocationsCmd(new List<long> { 9001 })));
                using (var user = AppModel.ReadUser())
                {
                    // After reloading from the server, the gold is exactly 50 lower, so the slot
                    // was charged one time only.
                    Assert.Equal(gold - 50, user.Resources.Raw.GoldMoney);
                    Assert.True(user.Locations[9001].GameData.TowerData.GetUnitSlot(11).Bought);
                }
            });
        }

        [Fact]
        public void J34_ConvertedTroopsStayInTheTowerInTheirMutantFormForTheirAntigen()
        {
            Commands.AtServer(() =>
            {
                Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance; });
                Assert.True(Commands.Ok(new GetOwnLocationsCmd(new List<long> { 9001 })));
                // Converts 20 units of InfantryUnit1 stationed in tower 9001.
                Assert.True(Commands.Ok(new MutateTroopsCmd(9001, new Troops(TroopsTypeId.InfantryUnit1, 20))));
                using (var user = AppModel.EditUser()) user.Locations.CachedLocations.Clear();
                Assert.True(Commands.Ok(new GetOwnLocationsCmd(new List<long> { 9001 })));
                using (var user = AppModel.ReadUser())
                {
                    // 20 infantry at 1 antigen each, out of the tower's 120.
                    Assert.Equal(100, user.Locations[9001].GameData.TowerData.Antigen);
                    // The player's unit in that tower is looked up with the id -9001.
                    var unit = user.Units.FindInSectorUnit(user.Id, -9001);
                    // All 20 units are now of the mutant type.
                    Assert.Equal(20, unit.TroopsPayload.Troops.Get(TroopsTypeId.InfantryUnit1Mutant));
                    // The user's unit and the tower's world data must agree on the troop counts by
                    // type.
                    Assert.Equal(unit.TroopsPayload.Troops.CountByType, user.Locations[9001].GameData.WorldData.Units.Single(u => u.OwnerUserId == user.Id).TroopsPayload.Troops.CountByType);
                }
            });
        }

        [Fact]
        public void J34_ReturnedAttackingTroopsLeaveTheTowerAndMarchHome()
        {
            Commands.AtServer(() =>
            {
                Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance; });
                Assert.True(Commands.Ok(new GetOwnLocationsCmd(new List<long> { 9001 })));
                // Orders the attacking units out of tower 9001.
                Assert.True(Commands.Ok(new ReturnTowerAttackingUnitsCmd(9001)));
                // The units tab's reload lists no troops in the tower; the next refresh has the player's on their way home.
                Assert.True(Commands.Ok(new GetOwnLocationsCmd(new List<long> { 9001 })));
                // The refresh brings the player's unit list, in which the returned unit appears.
                Assert.True(Commands.Ok(new AutoRefreshCmd()));
                using (var user = AppModel.ReadUser())
                {
                    // The reloaded tower has no units left.
                    Assert.Empty(user.Locations[9001].GameData.WorldData.Units);
                    // Unit 9102 is on its way home: its moving-back state is set.
                    Assert.NotNull(user.Units.Get().Single(u => u.UnitId == 9102).StateMovingBack);
                }
            });
        }

        [Fact]
        public void J34_GarrisonTabLoadsTheTowerItShows()
        {
            Commands.AtServer(() =>
            {
                Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance; });
                Assert.True(Commands.Ok(new GetOwnLocationsCmd(new List<long> { 9001 })));
                // The tower is known without its slots; opening its garrison tab loads them.
                using (var user = AppModel.EditUser()) user.Locations[9001].GameData.TowerData.UnitSlots = null;
                var garrison = new NordsEmitterUnitsTabContext();
                using (var user = AppModel.ReadUser()) garrison.Set(new UserRef<Location>(user, user.Locations[9001]));
                ((IContext)garrison).Enable();
                Main.Until(() => AppViewModel.RefreshQueue.TryRefresh() && garrison.UnitsSlotsList.Count > 0);
                // Five slots loaded, the same number the garrison test lists.
                Assert.Equal(5, garrison.UnitsSlotsList.Count);
            });
        }

        /// <summary>J29: the map scrolled past its first block keeps its position when its screen is switched off and on.</summary>
        [Fact]
        public void J29_MapPastItsFirstBlockKeepsItsPositionWhenSwitchedOffAndOn()
        {
            Main.Run(() =>
            {
                // The map stays inactive while it is built, so its components do not start until
                // every field below is assigned.
                var map = new GameObject("GlobalMap");
                map.SetActive(false);
                map.AddComponent<GlobalMapUtils>();
                var scroll = new GameObject("Controller");
                scroll.transform.parent = map.transform;
                var controller = scroll.AddComponent<GlobalMapScrollViewController>();
                var view = new GameObject("View");
                view.transform.parent = scroll.transform;
                // The view holds the drag camera, its Camera and its UIDraggableCamera.
                controller.View = view.AddComponent<DragCamera>();
                controller.View.Camera = view.AddComponent<Camera>();
                controller.View.draggableCamera = view.AddComponent<UIDraggableCamera>();
                controller.ViewBounds = new GameObject("ViewBounds").AddComponent<UIWidget>();
                controller.ViewBounds.transform.parent = view.transform;
                controller.Container = new GameObject("Container").AddComponent<UIWidget>();
                controller.Container.transform.parent = map.transform;
                controller.Template = new GameObject("Tile");
                controller.Template.AddComponent<GlobalMapTileView>();
                // Tiles are 256 by 256, and the single sprite is enough for the template tile.
                controller.TileSize = new Vector2(256, 256);
                controller.TileSprites = new List<Sprite> { new Sprite() };
                // The position set below has an X of 250, past the 100 set here for X.
                controller.ForceUpdateBlockX = controller.ForceUpdateBlockY = 100;
                // Only now do the components start, with every reference in place.
                map.SetActive(true);

                // The position is set after the start, so it is the one the disable and enable
                // must keep.
                controller.CurrentPosition = new MapPosStruct(250, 40);
                // Switching the controller's object off and on runs its disable and enable
                // handling.
                scroll.SetActive(false);
                scroll.SetActive(true);
                // The position must be (250, 40) again, the value set before the switch.
                Assert.Equal(new MapPosStruct(250, 40), controller.CurrentPosition);
            });
        }
    }
}

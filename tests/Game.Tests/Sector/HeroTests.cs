using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Character.Commands;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Gems.Commands;
using Assets.Model.Base.Gameplay.Inventory;
using Assets.Model.Base.Gameplay.Inventory.Commands;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Skills.Commands;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Nords.Forms.UserInfo;
using Newtonsoft.Json.Linq;
using Xunit;
using static Game.Tests.Sector.Server;

namespace Game.Tests.Sector
{
    /// <summary>J17, J18, J26-J28: the sector renamed, avatar and hero chosen, skills learned and reset, an item equipped, upgraded and powdered, a gem inserted and extracted.</summary>
    public class HeroTests
    {
        [Fact]
        public void J17_TheRenamedSectorComesBackWithItsNewName()
        {
            Play(() =>
            {
                Exec(new SetSectorNameCmd("Northwind", true));
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal("Northwind", user.Sector.Name);
                    // Gold is checked after the rename, so a rename that took no gold or the wrong
                    // price fails here.
                    Assert.Equal(450, user.Resources.Raw.GoldMoney);
                }
            });
        }

        [Fact]
        public void J18_AnAvatarAndAHeroAreChosen()
        {
            Play(() =>
            {
                Exec(new SetAvatarCmd("2", true));
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal("2", user.Sector.Avatar);
                    // The avatar change is charged too, which leaves 480 gold here against 450
                    // after the rename.
                    Assert.Equal(480, user.Resources.Raw.GoldMoney);
                }
                // The player's own change-of-hero item (902) is used up.
                Exec(new SetRaceAndGenderCmd(2));
                using (var user = AppModel.ReadUser())
                {
                    // The hero type id passed to SetRaceAndGenderCmd is the one read back, and the
                    // item count below shows which item paid for it.
                    Assert.Equal(2, user.Character.CharacterTypeId);
                    Assert.Equal(0, user.BlackMarket.GetItemsCount(902));
                }
            });
        }

        [Fact]
        public void J19_ALevelIsBoughtForGold()
        {
            Play(() =>
            {
                int level;
                // The level is read before the purchase, so the assert checks a gain of one
                // whatever level the sign-in starts at.
                using (var user = AppModel.ReadUser()) level = user.Experience.Level;
                Exec(new BuyExperienceCmd());
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(level + 1, user.Experience.Level);
                    // Only a drop in gold is required here, so any price passes; the exact balance
                    // is pinned in the next test.
                    Assert.True(user.Resources.Raw.GoldMoney < 500);
                }
            });
        }

        /// <summary>J19: the bought level, its price and its level's prize are kept at the server: a new sign-in brings them back.</summary>
        [Fact]
        public void J19_ABoughtLevelStaysAfterANewSignIn()
        {
            Main.AtServer(port =>
            {
                // Exec changes only the first session; the asserts that follow read the values the
                // new sign-in at this port brings back.
                Exec(new BuyExperienceCmd());
                Main.SignInAt(port);
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(6, user.Experience.Level);
                    Assert.Equal(1500, user.Experience.Experience);
                    Assert.Equal(470, user.Resources.Raw.GoldMoney);
                    // The troop count of type 5 is the level's prize, as the summary says, read
                    // back from the server after the new sign-in.
                    Assert.Equal(15, user.Troops.Get().CountByType[5]);
                }
            });
        }

        [Fact]
        public void J26_ASkillIsLearnedAndPointsAreReset()
        {
            Play(() =>
            {
                // Points go from a count to 4 here and then to 3 after ImproveSkillCmd, so each
                // call's point cost is checked on its own.
                Exec(new DiscardPointsCmd(new Dictionary<int, int> { { 1, 1 } }));
                using (var user = AppModel.ReadUser()) Assert.Equal(4, user.Skills.Points);
                Exec(new ImproveSkillCmd(1));
                using (var user = AppModel.ReadUser())
                {
                    var info = user.Skills[1].ConstructionInfo;
                    Assert.Equal(3, user.Skills.Points);
                    Assert.Equal(490, user.Resources.Raw.GoldMoney);
                    // The precision argument 0 rounds both values to whole seconds, so a duration
                    // of 60.4 s still passes.
                    Assert.Equal(60, (info.ConstructionFinishTime.Value - info.ConstructionStartTime.Value).TotalSeconds, 0);
                }
            });
        }

        /// <summary>J26: a skill at its last level shows as fully learned.</summary>
        [Fact]
        public void J26_ASkillAtItsLastLevelIsAtMaxLevel()
        {
            Main.Run(() =>
            {
                // The callback writes 3 at that path of the sign-in JSON before the user model is
                // built from it, so IsMaxLevel is read from the edited data.
                Main.SignIn(world => world["user"]["g"]["sa"]["s"][0]["c"]["l"] = 3);
                using (var user = AppModel.ReadUser()) Assert.True(user.Skills[1].IsMaxLevel);
            });
        }

        [Fact]
        public void J27_AnItemIsEquippedInTheActiveSlot()
        {
            Play(() =>
            {
                Exec(new MoveInventoryItemToActiveSlotCmd(7001, 2));
                using (var user = AppModel.ReadUser()) Assert.Equal(7001, user.Inventory.GetInventoryItemBySlotId(2).Id);
                // The item's panel shows its bonus: the sword's attack on infantry, at its first level and its last.
                var info = new InventoryItemInfoContext();
                ((IContext)info).Enable();
                // The panel is enabled before Set, so it is already in the refresh queue when the
                // item is given.
                info.Set(7001, null, null);
                // The && only reads Bonuses after a refresh that returned true, and Until repeats
                // until the panel has at least one bonus row.
                Main.Until(() => AppViewModel.RefreshQueue.TryRefresh() && info.Bonuses.Count > 0);
                // The three strings are compared as one array, so a failure shows title, current
                // value and new value together.
                Assert.Equal(new[] { "Infantry", "+1%", "+6%" }, new[] { info.Bonuses[0].Title.Value, info.Bonuses[0].Value.Value, info.Bonuses[0].NewValue.Value });
            });
        }

        /// <summary>J27: a sealed chest names the troop groups its item will affect.</summary>
        [Fact]
        public void J27_ASealedChestNamesItsArmouredAndArtilleryGroups()
        {
            Main.Run(() =>
            {
                Main.SignIn(world =>
                {
                    // Automatic sign-in is off here, which is why the test starts the model itself
                    // below.
                    world["signIn"]["auto"] = false;
                    // This replaces item 7002's stored group list before the model loads, so the
                    // chest's text is built from these values.
                    world["user"]["g"]["vn"]["s"]["7002"]["g"] = new JArray(4, 2);
                });
                AppModel.Start();
                // Stop sits in finally so the started model is stopped even when an assert throws.
                try
                {
                    var chest = new InventoryChestInfoContext();
                    ((IContext)chest).Enable();
                    chest.Set(7002, null);
                    // ContainedItems stays null until a refresh fills it, which is what Until
                    // waits for.
                    Main.Until(() => AppViewModel.RefreshQueue.TryRefresh() && chest.ContainedItems.Value != null);
                    // EndsWith checks only the end of the text, so any leading wording may change
                    // without failing the test.
                    Assert.EndsWith("Armoured, Artillery", chest.ContainedItems.Value);
                }
                finally { AppModel.Stop(); }
            });
        }

        [Fact]
        public void J27_AnEquippedItemStaysEquippedAfterANewSignIn()
        {
            Main.AtServer(port =>
            {
                Exec(new MoveInventoryItemToActiveSlotCmd(7001, 2));
                Main.SignInAt(port);
                using (var user = AppModel.ReadUser()) Assert.Equal(7001, user.Inventory.GetInventoryItemBySlotId(2).Id);
            });
        }

        /// <summary>J27: the item equipped in the active slot counts in the hero's bonuses as another player's view reads them.</summary>
        [Fact]
        public void J27_AnEquippedItemsBonusShowsToOtherPlayers()
        {
            Play(() =>
            {
                Exec(new MoveInventoryItemToActiveSlotCmd(7001, 2));
                // Asking for the player's own id through GetUserGameDataCmd returns the data as it
                // is served to another player's view.
                var visit = new GetUserGameDataCmd(AppModel.UserId);
                Main.Execute(visit);
                var seen = InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Infantry, visit.Response.Dto.GameData.InventoryData, false);
                Assert.True(seen.AttackBonus > 0);
                // The bonus from the served data must equal the one the local model computes, not
                // merely be positive.
                using (var user = AppModel.ReadUser()) Assert.Equal(user.Inventory.GetPowerBonusByGroup(TroopsGroupId.Infantry).AttackBonus, seen.AttackBonus);
            });
        }

        [Fact]
        public void J27_AnUpgradeIsChargedOnce()
        {
            Main.AtServer(port =>
            {
                Exec(new UpgradeInventoryItemCmd(7001));
                // Dust is read both before and after the new sign-in; the same 10 both times shows
                // the server charged the upgrade once and did not charge it again on reload.
                using (var user = AppModel.ReadUser()) Assert.Equal(10, user.Inventory.DustAmount);
                Main.SignInAt(port);
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(10, user.Inventory.DustAmount);
                    // The upgrade is still running after the new sign-in, so it is kept at the
                    // server with its timer.
                    Assert.True(user.Inventory.GetInventoryItem(7001).BuildingInProgress());
                }
            });
        }

        [Fact]
        public void J27_APowderedItemsDustArrivesOnceItsTimeHasPassed()
        {
            Main.AtServer(port =>
            {
                Exec(new PowderInventoryItemCmd(7004));
                System.DateTime finish;
                using (var user = AppModel.ReadUser())
                {
                    // The dust read straight after powdering is 30, before the powdered item's own
                    // dust has come in.
                    Assert.Equal(30, user.Inventory.DustAmount);
                    finish = user.Inventory.GetInventoryItem(7004).ConstructionInfo.ConstructionFinishTime.Value;
                }
                // The wait lasts until one second after the finish time, so the server has passed
                // it before the data is asked for.
                System.Threading.Thread.Sleep(finish - System.DateTime.UtcNow + System.TimeSpan.FromSeconds(1));
                // The server's stored inventory: the item gone, its dust (10) in the stored dust.
                var visit = new GetUserGameDataCmd(AppModel.UserId);
                Main.Execute(visit);
                Assert.False(visit.Response.Dto.GameData.InventoryData.InventoryItemsById.ContainsKey(7004));
                Assert.Equal(40, visit.Response.Dto.GameData.InventoryData.DustAmount);
                // Signing in again checks that the client's model shows the same 40 the server
                // stored.
                Main.SignInAt(port);
                using (var user = AppModel.ReadUser()) Assert.Equal(40, user.Inventory.DustAmount);
            });
        }

        [Fact]
        public void J28_AGemIsInsertedAndExtractedBackToStorage()
        {
            Main.AtServer(port =>
            {
                Exec(new ActivateGemCmd(1, 1));
                // Single fails unless exactly one gem is active, so a second activation of the
                // same gem would show.
                using (var user = AppModel.ReadUser()) Assert.Equal(1, user.Gem.ActiveGems.Single().Id);
                // A gem of a level the sign-in lets extract (up to 4) goes back to storage, kept at the server.
                Exec(new BreakGemCmd(1));
                Main.SignInAt(port);
                using (var user = AppModel.ReadUser())
                {
                    // After the new sign-in the active list is empty and gem 1 is back in storage,
                    // so both halves of the extraction were stored at the server.
                    Assert.Empty(user.Gem.ActiveGems);
                    Assert.Contains(user.Gem.Gems, g => g.Id == 1);
                }
            });
        }
    }
}

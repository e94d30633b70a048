using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.LoyalityProgram.Commands;
using Assets.Model.Base.Gameplay.AutoRefresh;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Ratings.Tournaments;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.SessionChest;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.ViewModel.Base.Forms.DailyLoyalty;
using Assets.ViewModel.Base.Forms.TreasureBox;
using Assets.ViewModel.Nords.Controls.MainScene;
using Assets.Views.NGUI.Controls.MainScene.Sector;
using Assets.Views.NGUI.Extensions.Cameras;
using Assets.Views.Nords.Controls.MainScene.Sector;
using Assets.Views.Nords.Controls.MainScene.Sector.Buildings;
using UnityEngine;
using Xunit;

namespace Game.Tests.Quests
{
    /// <summary>J55-J58: quest, daily quest, tournament and event prizes taken at the server stand-in.</summary>
    public class QuestTests
    {
        /// <summary>Runs the body as Main.AtServer does.</summary>
        internal static void AtServer(Action body)
        {
            Main.AtServer(port => body());
        }

        private static double Money()
        {
            using (var user = AppModel.ReadUser()) return user.Resources.Raw.Money;
        }

        /// <summary>Closes the quest as the quest info and tournament forms do; the server's full refresh brings the result.</summary>
        private static void Close(int prototypeId)
        {
            UserRef<QuestState> state;
            using (var user = AppModel.ReadUser()) state = UserRef.Make(user, user.Quests.GetStateByPrototype(prototypeId));
            Main.Execute(new CloseQuestCmd(state));
        }

        /// <summary>J56: a completed quest's reward is claimed: the quest is closed and its resources and experience given.</summary>
        [Fact]
        public void CompletedQuestGivesItsReward()
        {
            AtServer(() =>
            {
                var money = Money();
                long experience;
                using (var user = AppModel.ReadUser()) experience = user.Experience.Experience;
                Close(200501);
                using (var user = AppModel.ReadUser())
                {
                    Assert.Null(user.Quests.GetStateByPrototype(200501));
                    Assert.Equal(experience + 20, user.Experience.Experience);
                }
                Assert.Equal(300, Math.Floor(Money() - money));
            });
        }

        /// <summary>J56: a quest queued in the list's batch before the batch runs, then flushed (the list closed), is still closed and rewarded.</summary>
        [Fact]
        public void QuestFlushedBeforeItsBatchRunsGivesItsReward()
        {
            AtServer(() =>
            {
                var money = Money();
                var batch = new CloseQuestsCmd();
                using (var user = AppModel.EditUser())
                {
                    batch.AddState(user, UserRef.Make(user, user.Quests.GetStateByPrototype(200501)));
                    batch.Flush(user);
                }
                Main.Execute(batch);
                using (var user = AppModel.ReadUser())
                    Assert.Null(user.Quests.GetStateByPrototype(200501));
                Assert.Equal(300, Math.Floor(Money() - money));
            });
        }

        /// <summary>J68: the collect-resources wizard opened on a quest while no building has resources to collect finishes with no step left.</summary>
        [Fact]
        public void CollectResourcesWizardWithNothingToCollectEndsWithNoStep()
        {
            Main.Run(() =>
            {
                Main.SignIn();
                using (var user = AppModel.EditUser())
                    foreach (var building in user.Sector.Buildings) building.BuildingInfo.LocalStorage = null;
                var wizard = new CollectResourcesWizardContext();
                var finished = false;
                wizard.OnFinished += () => finished = true;
                using (var user = AppModel.ReadUser())
                {
                    Assert.Null(WizardManager.GetTargetResourceBuilding(user));
                    wizard.SetQuestState(user, UserRef.Make(user, user.Quests.GetStateByPrototype(200500)));
                }
                Assert.True(finished);
                Assert.Equal(WizardStep.None, wizard.Step);
            });
        }

        /// <summary>Refreshes until the quest's stored state comes back completed (the running loop asks its completion).</summary>
        private static void UntilCompleted(int prototypeId)
        {
            Main.Until(() =>
            {
                Main.Execute(new AutoRefreshCmd());
                using (var user = AppModel.ReadUser()) return user.Quests.GetStateByPrototype(prototypeId).StateId == QuestStateId.Completed;
            });
        }

        /// <summary>J56: the Senate's upgrade finished with the gold boost counts as its next level, so "Build up the Senate" (to 3) completes.</summary>
        [Fact]
        public void BoostedConstructionCountsAsItsNextLevel()
        {
            AtServer(() =>
            {
                UserRef<SceneObject> senate;
                using (var user = AppModel.ReadUser()) senate = new UserRef<SceneObject>(user, user.Sector.GetBuildingByType(100));
                Main.Execute(new UpgradeBuildingCmd(senate));
                Main.Execute(new BuyBuildingBoostCmd(senate));
                UntilCompleted(200500);
            });
        }

        /// <summary>J57: a daily quest started runs from now for its duration; the gold boost ends it.</summary>
        [Fact]
        public void DailyQuestRunsItsDurationFromNow()
        {
            AtServer(() =>
            {
                Main.Execute(new StartQuestCmd(180001));
                UserRef<QuestState> daily;
                using (var user = AppModel.ReadUser())
                {
                    var state = user.Quests.GetStateByPrototype(180001);
                    Assert.Equal(QuestStateId.InProgress, state.StateId);
                    Assert.InRange((state.TimeDeadline.Value - AppModel.ServerTime.UtcNow).TotalMinutes, 59, 61);
                    daily = UserRef.Make(user, state);
                }
                Main.Execute(new BuyDailyBoostCmd(daily));
                UntilCompleted(180001);
            });
        }

        /// <summary>J57: the daily quests reset item used after a daily quest's prize is taken lists both daily quests again; they stay after a refresh.</summary>
        [Fact]
        public void DailyResetItemOpensNewDailyQuests()
        {
            AtServer(() =>
            {
                Close(180002);
                Main.Execute(new ActivateBlackMarketItemCmd(10002));
                Main.Execute(new RefreshDailyQuestsCmd());
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(new[] { 180001, 180002 }, user.Quests.GetDailyQuests().Where(s => s.StateId == QuestStateId.New).Select(s => s.PrototypeId).OrderBy(i => i));
                    Assert.Equal(1, user.BlackMarket.ResetDailyQuestCount);
                    Assert.Equal(0, user.BlackMarket.GetItemsCount(10002));
                }
            });
        }

        /// <summary>J58: the running tournament's standings show best first with their prizes by place; the finished tournament has won a prize, which is taken.</summary>
        [Fact]
        public void TournamentStandingsAndTheFinishedOnesPrize()
        {
            AtServer(() =>
            {
                Main.Execute(new GetTournamentRatingBonusesCmd(20001));
                Main.Execute(new GetUserTournamentRatingCmd(1, 10, 20001));
                using (var user = AppModel.ReadUser())
                {
                    var top = AppModel.Ratings[RatingPeriod.AllTime, AppModel.Ratings.GetGlobalMissionRatingId(20001, 1)];
                    var rows = TournamentHelper.GetTournamentRatingList(user, top, AppModel.Ratings.GetTournamentUserPrize(20001, 1)).ToList();
                    Assert.Equal(new[] { "300", "120", "40" }, rows.Select(r => r.Points.Value));
                    Assert.Equal(new[] { "50", "20", "20" }, rows.Select(r => r.GoldMoneyValue.Value));
                    var finished = user.Quests.GetStateByPrototype(20002);
                    var points = TournamentHelper.GetTotalCollectedUserPoints(finished.Completions[0].Tournament.GatheredUserPoints);
                    Assert.True(TournamentRewardHelper.CheckRewardExistance(user, user.Quests[finished.QuestId], finished, (int)points));
                }

                var money = Money();
                Close(20002);
                using (var user = AppModel.ReadUser())
                    Assert.Null(user.Quests.GetStateByPrototype(20002));
                Assert.Equal(800, Math.Floor(Money() - money));
            });
        }

        /// <summary>J58: a tournament with alliance prizes lists them for a full member of an alliance since before its middle (the player leads the Northern Guard).</summary>
        [Fact]
        public void TournamentAlliancePrizesAreListedForAFullMember()
        {
            AtServer(() =>
            {
                Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance; });
                using (var user = AppModel.ReadUser())
                {
                    var state = user.Quests.GetStateByPrototype(20001);
                    var quest = user.Quests[state.QuestId];
                    // The running tournament offers the finished one's prize scale to alliances too.
                    quest.TournamentAlliancePointsBonuses = user.Quests[user.Quests.GetStateByPrototype(20002).QuestId].TournamentUserPointsBonuses;
                    Assert.NotNull(TournamentHelper.GetTournamentAlliancePointsBonuses(user, quest, state));
                }
            });
        }

        /// <summary>The treasure box form, refreshed as its subscriptions do.</summary>
        private class Box : TreasureBoxContext
        {
            public void Load()
            {
                using (var user = AppModel.ReadUser()) Refresh(user);
            }
        }

        /// <summary>
        /// J55: the treasure box is opened and its won discount shown, today's loyalty prize, shown waiting, is taken
        /// from the loyalty days (tomorrow's is refused), and the session chest's prize is taken with the next chest due later.
        /// </summary>
        [Fact]
        public void TreasureLoyaltyAndChestPrizesAreTaken()
        {
            AtServer(() =>
            {
                var money = Money();
                Main.Execute(new OpenTreasureBoxCmd(2, 90001));
                var box = new Box();
                box.Load();
                Assert.Equal("-30", (string)box.DiscountPercent);

                List<DailyLoyaltyItemContext> days;
                using (var user = AppModel.ReadUser())
                    days = StaticData.Current.LoyaltyProgramData.LoyalityProgramDays.Select(d =>
                    {
                        var day = new DailyLoyaltyItemContext();
                        day.Set(user, d);
                        return day;
                    }).ToList();
                Assert.Equal("Day 2", days[1].DayNumber.Value);
                Assert.Equal((int)DayPrizeStateEnum.Collected, days[0].DayPrizeStateId.Value);
                Assert.Equal((int)DayPrizeStateEnum.NotCollected, days[1].DayPrizeStateId.Value);
                days[1].Click();
                Main.Until(() => days[1].DayPrizeStateId.Value == (int)DayPrizeStateEnum.Collected);
                var tomorrow = new GiveLoyaltyProgramPrizeCmd(new List<int> { 3 });
                Assert.False(Commands.Ok(tomorrow));
                Assert.Equal("There is no prize for this day.", AppModel.Errors.GetMessage(tomorrow.Response.FaultDto, ErrorSource.GameCommand).MainMessage);

                Main.Execute(new ClaimSessionChestRewardCmd());
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(QuestStateId.Completed, user.GlobalEvents.Treasure.StateId);
                    Assert.False(user.LoyalityProgram.DayWithPrize(2));
                    Assert.True(user.LoyalityProgram.DayWithPrize(3));
                    Assert.True(user.SessionChest.NextChestFinishTime > AppModel.ServerTime.UtcNow);
                }
                Assert.Equal(1000, Math.Floor(Money() - money));
            });
        }

        /// <summary>J68: the collect-resources wizard that finds a building to collect from goes on to quest info and leaves the caller's user context open.</summary>
        [Fact]
        public void CollectResourcesWizardLeavesTheCallersContextOpen()
        {
            Main.Run(() =>
            {
                Main.SignIn();
                using (var user = AppModel.EditUser())
                    user.Sector.Buildings.First().BuildingInfo.LocalStorage = new Assets.Model.Base.Gameplay.Common.Resources { Uranium = 5, Titanite = 5 };
                var wizard = new CollectResourcesWizardContext();
                using (var user = AppModel.ReadUser())
                {
                    wizard.SetQuestState(user, UserRef.Make(user, user.Quests.GetStateByPrototype(200500)));
                    Assert.Same(user, UserReadContext.Current);
                }
                Assert.Equal(WizardStep.QuestInfo, wizard.Step);
            });
        }

        /// <summary>J68: the wizard's move to a slot whose building has not loaded yet ends with no target.</summary>
        [Fact]
        public void SectorMoveToASlotWithNoLoadedBuildingEndsWithNoTarget()
        {
            Main.Run(() =>
            {
                Main.SignIn();
                AppViewModel.MainScene.SetMainSceneContext(new NordsMainSceneContext());
                var sector = new GameObject("sector");
                sector.SetActive(false);
                var view = sector.AddComponent<NordsSectorView>();
                view.CameraZoom = sector.AddComponent<CameraZoom>();
                view.CameraConstrainControl = sector.AddComponent<SectorCameraDynamicConstrain>();
                var camera = new GameObject("camera");
                camera.transform.parent = sector.transform;
                view.DragCamera = camera.AddComponent<DragCamera>();
                view.DragCamera.Camera = camera.AddComponent<Camera>();
                view.DragCamera.CameraTweener = camera.AddComponent<TweenPosition>();
                view.DragCamera.draggableCamera = camera.AddComponent<UIDraggableCamera>();
                var slot = new GameObject("slot");
                slot.transform.parent = sector.transform;
                slot.AddComponent<NordsSectorBuildingView>().SlotId = 1;
                sector.SetActive(true);
                Host.Step(0.02f);
                var target = sector;
                view.OnMovingFinished += building => target = building;
                view.InitMovingToTarget(1);
                for (var i = 0; i < 50 && target == sector; i++) Host.Step(0.1f);
                Assert.Null(target);
                UnityEngine.Object.DestroyImmediate(sector);
                AppViewModel.MainScene.Reset();
            });
        }
    }
}

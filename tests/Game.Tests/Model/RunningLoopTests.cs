using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.AutoRefresh;
using Assets.Model.Base.Gameplay.Chat;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Forms.Virality;
using Assets.ViewModel.Base.Popups;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests.Model
{
    /// <summary>
    /// The model's running loop (normalization and the refresh; the daily quests' refresh), the chat rooms it fills,
    /// and the first commit's callers that open a user context inside another.
    /// </summary>
    public class RunningLoopTests
    {
        /// <summary>The level-up manager of the main scene, refreshed as the refresh queue does.</summary>
        private class LevelUps : LevelUpManagerContext { public void RefreshIn(UserReadContext u) { Refresh(u); } }

        /// <summary>The virality form, initialized as the form does on open.</summary>
        private class Virality : ViralityContext { public void InitializeIn(UserReadContext u) { Initialize(u); } }

        /// <summary>Signs in from the data file without a server, the refresh off, and starts the model.</summary>
        private static void StartWithoutServer(Action<JObject> editWorld = null)
        {
            Main.SignIn(world =>
            {
                world["signIn"]["auto"] = false;
                editWorld?.Invoke(world);
            });
            AppModel.Start();
        }

        private static T Read<T>(Func<UserReadContext, T> read)
        {
            using (var user = AppModel.ReadUser())
                return read(user);
        }

        private static void Refresh()
        {
            var done = false;
            new AutoRefreshCmd().IfFinished(() => done = true).Execute();
            Main.Until(() => done);
        }

        /// <summary>J11: right after the start the loop has set the limits, and a mine's stock moves to the account.</summary>
        [Fact]
        public void ProducerStockIsCollectedRightAfterTheStart()
        {
            Main.Run(() =>
            {
                try
                {
                    StartWithoutServer();
                    Main.Until(() => Read(u => u.Resources.ResourcesLimit.Uranium) > 0);
                    using (var user = AppModel.EditUser())
                    {
                        var mine = user.Sector.Buildings.Single(b => b.Id == 4);
                        var held = mine.BuildingInfo.LocalStorage.Uranium;
                        var before = user.Resources.Raw.Uranium;
                        Assert.True(held >= 40);
                        Assert.True(user.Sector.TryClickResourceBuilding(mine));
                        Assert.Equal(before + held, user.Resources.Raw.Uranium, 6);
                        Assert.Equal(0, mine.BuildingInfo.LocalStorage.Uranium, 6);
                    }
                }
                finally { AppModel.Stop(); }
            });
        }

        /// <summary>J12: an upgrade keeps its worker busy and completes when its time comes, with no command sent.</summary>
        [Fact]
        public void FinishedConstructionCompletesWithoutACommand()
        {
            Main.Run(() =>
            {
                try
                {
                    // The barracks (id 3, level 2) ends its upgrade 2 s after the sign-in's server time.
                    StartWithoutServer(world => world["user"]["g"]["sd"]["s"]["o"][2]["c"] =
                        JObject.Parse("{\"l\":2,\"s\":\"2025-12-31T23:00:00Z\",\"f\":\"2026-01-01T00:00:02Z\"}"));
                    Assert.Equal(WorkerState.Busy, Read(u => u.Workers.Workers[0].State));

                    Main.Until(() => Read(u => u.Sector.Buildings.Single(b => b.Id == 3).ConstructionInfo.Level) == 3);
                    Assert.False(Read(u => u.Sector.Buildings.Single(b => b.Id == 3).ConstructionInfo.IsInProgress));
                    Assert.Equal(WorkerState.Ready, Read(u => u.Workers.Workers[0].State));
                }
                finally { AppModel.Stop(); }
            });
        }

        /// <summary>J10: back from a pause the refresh goes at once and brings the full user data it asks for.</summary>
        [Fact]
        public void ResumeBringsTheFullUserBack()
        {
            Main.AtServer(port =>
            {
                using (var user = AppModel.EditUser())
                    user.Resources.Raw.Money = 1;

                AppModel.Suspend();
                AppModel.Resume();
                Main.Until(() => Read(u => u.Resources.Raw.Money) > 19000);
            });
        }

        /// <summary>J57: the loop refreshes the daily quests once their refresh is due (the stored last one is long past): counted today.</summary>
        [Fact]
        public void DailyQuestsAreRefreshedWhenDue()
        {
            Main.AtServer(port =>
            {
                Main.Until(() => Read(u => u.Quests.DailyQuestData.RefreshesNumber) == 1);
                Assert.Equal(AppModel.ServerTime.UtcNow.Date, Read(u => u.Quests.DailyQuestData.LastRefreshTime.Date));
            });
        }

        /// <summary>J11: the sign-in time stands after the first reply that carries the stored user, so mining isn't cut as after days away.</summary>
        [Fact]
        public void TheSignInTimeSurvivesTheFirstReply()
        {
            Main.AtServer(port => Assert.Equal(AppModel.ServerTime.UtcNow.Date, Read(u => u.Stats.LastSignInTime.Date)));
        }

        /// <summary>
        /// J43: the tabs' rooms fill from the refresh, another player's message among them; a message sent to the
        /// global tab's room is taken (no ban) and comes back into the room with the next refresh.
        /// </summary>
        [Fact]
        public void ChatMessagesArriveAndASentOneComesBack()
        {
            var server = Main.StartServer(out var port);
            try
            {
                Main.Run(() =>
                {
                    try
                    {
                        Main.SignInAt(port);
                        AppModel.Chat.Init(50, 50, 100);
                        var chat = new MainSceneChatContext();
                        Refresh();
                        Main.Until(() => chat.GetRoom(ChatTab.Global).Messages.Any(m => m.UserId == 1002));
                        var radio = chat.GetRoom(ChatTab.Global);
                        Assert.Equal("radio", radio.RoomId);
                        Assert.NotNull(chat.GetRoom(ChatTab.Regional));
                        Assert.Equal("alliance_4001", chat.GetRoom(ChatTab.Alliance).RoomId);

                        var sent = false;
                        new ChatSendMessageCmd("Hello radio", radio.RoomId).IfFinished(() => sent = true).Execute();
                        Main.Until(() => sent);
                        Assert.Null(AppModel.Chat.GetBanInfo(radio.RoomId));

                        Refresh();
                        Main.Until(() => radio.Messages.Any(m => m.UserId == 1001 && m.Text == "Hello radio"));
                        Assert.Single(radio.Messages, m => m.UserId == 1002);
                    }
                    finally { AppModel.Stop(); }
                });
            }
            finally { server.Kill(); server.WaitForExit(); }
        }

        /// <summary>
        /// J19, J69: a bought level, then one gained by points, each stored by the level-up manager's refresh (an
        /// edit inside its read), so the popup is not asked again; the popup lists the prizes of the level gained.
        /// </summary>
        [Fact]
        public void GainedLevelIsShownOnce()
        {
            var server = Main.StartServer(out var port);
            try
            {
                Main.Run(() =>
                {
                    Main.SignInAt(port);
                    // The manager acts in the main scene only, as the scene load sets it.
                    var scene = typeof(AppViewModel).GetProperty("CurrentScene");
                    scene.SetValue(null, SceneId.Main);
                    var manager = new LevelUps();

                    var done = false;
                    new BuyExperienceCmd().IfFinished(() => done = true).Execute();
                    Main.Until(() => done);
                    using (var user = AppModel.ReadUser())
                        manager.RefreshIn(user);
                    Assert.Equal((int?)6, Read(u => u.Experience.OldLevel));

                    using (var user = AppModel.EditUser())
                        user.Experience.AddPoints(StaticData.Current.UserLevelData.PointsForLevel[6] - user.Experience.Experience);
                    using (var user = AppModel.ReadUser())
                        manager.RefreshIn(user);
                    Assert.Equal((int?)7, Read(u => u.Experience.OldLevel));

                    var popup = new LevelUpContext();
                    popup.SetState(new LevelUpContext.State { OldLevel = 6, NewLevel = 7 });
                    Assert.NotEmpty(popup.Gifts);
                    scene.SetValue(null, SceneId.Loading);
                });
            }
            finally { server.Kill(); server.WaitForExit(); }
        }

        /// <summary>J48: the virality form opened with no state makes its default one inside its own read.</summary>
        [Fact]
        public void ViralityFormOpensWithNoState()
        {
            Main.Run(() =>
            {
                Main.SignIn();
                var form = new Virality();
                using (var user = AppModel.ReadUser())
                    form.InitializeIn(user);
                Assert.Equal(ViralityContext.Tab.ViralityInfo, form.CurrentState.TabToOpen);
            });
        }
    }
}

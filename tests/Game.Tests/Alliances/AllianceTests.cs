using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Chat;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.AutoRefresh;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Forms.AllianceBroadcastMessage;
using Assets.ViewModel.Base.Forms.AllianceStatistics;
using Assets.ViewModel.Base.Forms.Chat;
using Assets.Model.Base.Gameplay.Inventory.Commands;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Embassy.EmbassyItems;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Popups;
using Xunit;

namespace Game.Tests.Alliances
{
    /// <summary>J36-J42 and J44 against the server stand-in: alliances found, joined, created, viewed and run.</summary>
    public class AllianceTests
    {
        /// <summary>The player's alliance, once the model has loaded it (the player starts as the Northern Guard's leader).</summary>
        private static long AllianceId()
        {
            // The condition opens and disposes its own user read each time it is evaluated, so
            // each check sees the model as it stands at that moment rather than a snapshot held
            // from before.
            Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance; });
            // Read in a separate using, after the wait has seen HasAlliance true.
            using (var user = AppModel.ReadUser()) return user.Alliance.Id;
        }

        /// <summary>The alliance as the server holds it (VisitAlliance).</summary>
        private static AllianceGameData OnServer(long allianceId)
        {
            var visit = new AllianceVisitCmd(allianceId);
            // Success is asserted before Dto is touched, so a failed visit stops the test at this
            // assertion rather than at a read of a reply that failed.
            Assert.True(Commands.Ok(visit));
            return visit.Dto.GameData;
        }

        [Fact]
        public void J36_RequestToAnOpenAllianceMakesThePlayerAMember()
        {
            Commands.AtServer(() =>
            {
                // The test starts with the player out of any alliance; only then can a single
                // pending invitation and a request to another alliance be checked.
                Commands.LeaveAlliance();
                // The Red Falcons' invitation is declined.
                UserAllianceInvitation invitation;
                // Single requires exactly one pending invitation; none or several fail the test
                // here.
                using (var user = AppModel.ReadUser()) invitation = user.Alliance.UserAllianceInvitations.Single();
                Assert.Equal(4002, invitation.AllianceId);
                Assert.True(Commands.Ok(new DeclineAllianceInvitationCmd(invitation)));
                // Declining is checked on the server side: alliance 4002 no longer lists the
                // invitation as sent.
                Assert.Empty(OnServer(4002).MembershipData.InvitationsSent);
                Assert.True(Commands.Ok(new AddAllianceRequestCmd(4001)));
                // The request makes 4001 the player's alliance in the model at once, while the
                // full load of that alliance comes later through the running loop.
                using (var user = AppModel.ReadUser()) Assert.Equal(4001, user.Alliance.UserAllianceId);
                Assert.Contains(OnServer(4001).MembershipData.Members, m => m.UserId == AppModel.UserId && m.RankId == AllianceMemberRankId.Recruit);
                // The model's running loop loads the alliance the full refresh named.
                Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance && user.Alliance.Id == 4001; });
            });
        }

        [Fact]
        public void J37_CreatedAllianceIsLedByThePlayer()
        {
            Commands.AtServer(() =>
            {
                Commands.LeaveAlliance();
                // The emblem string is passed as is; this test checks only the name, the rank and
                // the membership.
                Assert.True(Commands.Ok(new CreateAllianceCmd("Iron Wolves", "IW", "bg:1,img:1,col:1")));
                long id;
                using (var user = AppModel.ReadUser())
                {
                    // Value throws if the model has no alliance id, so a create that left it unset
                    // fails here.
                    id = user.Alliance.UserAllianceId.Value;
                    Assert.Equal(AllianceMemberRankId.Leader, user.Alliance.UserRankId);
                }
                // The name is read from the alliance notes keyed by the new id, without visiting
                // the alliance.
                Assert.Equal("Iron Wolves", AppModel.AllianceNotes[id].Name);
                // (The model loads it once its throttle of alliance loads, 30 s after the left one's, has passed.)
                Assert.Contains(OnServer(id).MembershipData.Members, m => m.UserId == AppModel.UserId && m.RankId == AllianceMemberRankId.Leader);
            });
        }

        [Fact]
        public void J38_AllianceIsViewedWithItsDeputyAndItsAchievementBonusTaken()
        {
            Commands.AtServer(() =>
            {
                var data = OnServer(4001);
                // Single expects the seeded alliance 4001 to have exactly one member of Deputy
                // rank.
                var deputy = data.MembershipData.Members.Single(m => m.RankId == AllianceMemberRankId.Deputy);
                // Only user notes are asked for; the other two id lists are empty.
                Assert.True(Commands.Ok(new GetNotesCmd(new List<long> { deputy.UserId }, new List<long>(), new List<long>())));
                Assert.Equal("Northern Keep", AppModel.UserNotes[deputy.UserId].SectorName);
                Assert.Equal(4001, AppModel.UserNotes[deputy.UserId].AllianceId);

                // As a member, the player takes the bonus the alliance's achievement holds for it: its skill points.
                int points;
                using (var user = AppModel.ReadUser())
                {
                    // The bonus must be active before it is taken, or the later null check would
                    // prove nothing.
                    Assert.NotNull(AllianceAchievementHelper.GetActiveBonus(user, AllianceAchievementTypeId.TroopsTrained));
                    points = user.Skills.Points;
                }
                Assert.True(Commands.Ok(new AllianceAchievementApplyBonusCmd(AllianceAchievementTypeId.TroopsTrained)));
                using (var user = AppModel.ReadUser())
                {
                    // Taking the bonus adds exactly one skill point and clears the active bonus,
                    // so it cannot be taken twice.
                    Assert.Equal(points + 1, user.Skills.Points);
                    Assert.Null(AllianceAchievementHelper.GetActiveBonus(user, AllianceAchievementTypeId.TroopsTrained));
                }
            });
        }

        /// <summary>J38: on the statistics' Recon tab a member's change of the week counts his attacking scouts in both weeks.</summary>
        [Fact]
        public void J38_ReconChangeCountsTheAttackingScoutsInBothWeeks()
        {
            Main.Run(() =>
            {
                // Builds one Infantry group holding one troop of the given power, so each figure
                // below is simply that power.
                Dictionary<int, TroopsStats> Scouts(double power) => new Dictionary<int, TroopsStats> { { (int)TroopsGroupId.Infantry, new TroopsStats { Count = 1, Power = power } } };
                var member = new AllianceMember
                {
                    RankId = AllianceMemberRankId.Recruit,
                    UserTroopsStats = new AllianceUserTroopsStats { IntelligencePowerByGroup = Scouts(100), AttackingIntelligencePowerByGroup = Scouts(50) },
                    UserTroopsStatsLastWeek = new AllianceUserTroopsStats { IntelligencePowerByGroup = Scouts(100), AttackingIntelligencePowerByGroup = Scouts(50) }
                };
                // Recon sums intelligence and attacking intelligence: 100 + 50 = 150 this week,
                // the same last week, so the change is 150 − 150 = 0.
                var row = new MemberStatisticsItemContext();
                row.Set(new MemberStatisticsItemContext.State { KindId = TroopsKindId.Recon, Member = member });
                // The same 150 both weeks: no change.
                Assert.Equal(150, row.CurrentValue.Value);
                Assert.Equal(0, row.Changes);
            });
        }

        [Fact]
        public void J39_LeaderLeavingStartsTheDeletionWhichCanBeCancelled()
        {
            Commands.AtServer(() =>
            {
                var id = AllianceId();
                // Leaving as leader does not remove the alliance; the model and the server both
                // mark it as being deleted.
                Assert.True(Commands.Ok(new LeaveAllianceCmd(id)));
                using (var user = AppModel.ReadUser()) Assert.True(user.Alliance.DeletionInProgress);
                Assert.True(OnServer(id).DeletionInProgress);
                // Cancelling clears the flag on both sides, which the two asserts below check.
                Assert.True(Commands.Ok(new CancelDeleteAllianceCmd(id)));
                using (var user = AppModel.ReadUser()) Assert.False(user.Alliance.DeletionInProgress);
                Assert.False(OnServer(id).DeletionInProgress);
            });
        }

        [Fact]
        public void J40_SettingsAreKeptAndTheExtensionRaisesTheLimit()
        {
            Commands.AtServer(() =>
            {
                var id = AllianceId();
                // The third argument, 7, is read back as the required member level, and the second
                // as the extended description.
                Assert.True(Commands.Ok(new UpdateAllianceSettingsCmd("Wolves", "We hold the line.", 7)));
                using (var user = AppModel.ReadUser()) Assert.Equal(7, user.Alliance.Membership.RequiredMemberLevel);

                // The first extension in static data is used; its MembersLimit is the limit
                // expected after extending.
                var extension = StaticData.Current.AllianceData.AllianceExtensions.First();
                Assert.True(Commands.Ok(new AllianceExtendCmd(id, extension)));
                // The next alliance reply carries the alliance's new data: the new limit, and the settings kept.
                Assert.True(Commands.Ok(new SaveAlliancePermissionsCmd(new Dictionary<int, int> { { (int)AllianceMemberRankId.Recruit, (int)AlliancePermissionType.Statistics } })));
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(extension.MembersLimit, user.Alliance.Membership.MembersLimit);
                    Assert.Equal(7, user.Alliance.Membership.RequiredMemberLevel);
                    Assert.Equal("We hold the line.", user.Alliance.Appearance.ExtendedDescription);
                    Assert.True(user.Alliance.Permissions.HasPermission(AllianceMemberRankId.Recruit, AlliancePermissionType.Statistics));
                }
            });
        }

        /// <summary>The alliance broadcast form, its list loaded as Refresh does.</summary>
        private class BroadcastForm : AllianceBroadcastMessageContext
        {
            /// <summary>
            /// Exposes the form's LoadMessages through a public method, with a user read opened and
            /// disposed around it.
            /// </summary>
            public void Load() { using (var user = AppModel.ReadUser()) LoadMessages(user); }
        }

        [Fact]
        public void J41_BroadcastsAreCountedForTheLeaderAndKeptInTheMail()
        {
            Commands.AtServer(() =>
            {
                // Called only for its wait, so the alliance is loaded before the leader sends
                // anything.
                AllianceId();
                Assert.True(Commands.Ok(new SendAllianceMessageCmd("Muster at dawn.", new List<int> { 10, 80 })));
                // Two sends by the leader give a leader count of 2 and a deputies' count of 0.
                Assert.True(Commands.Ok(new SendAllianceMessageCmd("Bring antigen.", new List<int> { 10 })));
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(2, user.Alliance.Message.LeaderDailyMessagesSent);
                    Assert.Equal(0, user.Alliance.Message.DeputiesDailyMessagesSent);
                }
                // The next refresh brings them in the player's mail, which the broadcast form lists.
                Assert.True(Commands.Ok(new AutoRefreshCmd()));
                var form = new BroadcastForm();
                form.Load();
                // The form lists the messages in the order they were sent.
                Assert.Equal(new[] { "Muster at dawn.", "Bring antigen." }, form.Messages.List.Select(m => (string)m.MessageText));
            });
        }

        [Fact]
        public void J42_AllianceMissionShowsItsMembersProgress()
        {
            Commands.AtServer(() =>
            {
                var id = AllianceId();
                using (var user = AppModel.ReadUser())
                {
                    // The seeded current mission is in progress; its stats type has 3 steps in
                    // static data, and the members' progress adds up to 6.
                    var mission = user.Alliance.Missions.GetCurrentMission();
                    Assert.Equal(AllianceMissionState.InProgress, mission.MissionState);
                    Assert.Equal(3, StaticData.Current.AllianceData.MissionStepsByStatsType[(int)mission.StatsType].Count);
                    Assert.Equal(6, user.Alliance.Missions.GetAllProgress(mission));
                    // The events selector lists the finished mission too, whose outro the player is then shown.
                    Assert.Contains(GlobalEventsHelper.GetAllianceMissionsContextList(user), row => row.StateId.Value == (int)AllianceMissionState.Completed);
                }
                // Built as a Func so each call rereads the user. It counts black-market items
                // whose type is the first step's mission item.
                Func<int> chests = () => { using (var user = AppModel.ReadUser()) return user.BlackMarket.Items.Count(i => (int)i.TypeId == StaticData.Current.AllianceData.MissionItemIdByStep[0]); };
                Assert.Equal(0, chests());
                // Marking mission 1 is checked through the player's own game data, which shows it
                // as OutroShown.
                Assert.True(Commands.Ok(new SetUserAllianceMissionStateCmd(id, 1)));
                var visit = new GetUserGameDataCmd(AppModel.UserId);
                Main.Execute(visit);
                Assert.Equal(AllianceMissionState.OutroShown, visit.Response.Dto.GameData.AllianceData.AllianceMissions.Single(m => m.MissionId == 1).State);
                // Its two completed steps' chests reach the player's items at the next refresh, once.
                Assert.True(Commands.Ok(new SetUserAllianceMissionStateCmd(id, 1)));
                Assert.True(Commands.Ok(new AutoRefreshCmd()));
                Assert.Equal(2, chests());
            });
        }

        /// <summary>
        /// A room made joins the chat at the next refresh; the leader taps the deputy's message in the chat form's
        /// alliance tab, and the card that opens bans and unbans him in that room.
        /// </summary>
        [Fact]
        public void J44_ChatRoomJoinsTheChatAndTheLeadersCardBansAndUnbansAMember()
        {
            Commands.AtServer(() => Screens.InMainScene(() =>
            {
                // The ban button below depends on this feature, so the test stops here if it is
                // off.
                Assert.True(AppModel.Settings.Features.AllianceChatModerationEnabled);
                var id = AllianceId();
                var signIn = Main.SignInResult;
                // The chat is set up with the sign-in limits before any room can be looked up.
                AppModel.Chat.Init(signIn.ChatUsersPerRadioRoom, signIn.ChatUsersPerRegionalRoom, signIn.ChatMaxMessagesPerRoom);
                // The room's id is worked out before the room exists, so the same id can be
                // checked after it is made and after it is removed.
                var officers = AppModel.Chat.GetCustomAllianceRoomId(id, AllianceChatRoomId.Main);
                Assert.True(Commands.Ok(new SetAllianceChatRoomCmd(AllianceChatRoomId.Main, "Officers", new[] { AllianceMemberRankId.Leader })));
                // The room reaches the client's chat only with a refresh; the command alone is not
                // enough.
                Assert.True(Commands.Ok(new AutoRefreshCmd()));
                Assert.NotNull(AppModel.Chat.GetRoom(officers));
                Assert.True(Commands.Ok(new RemoveAllianceChatRoomCmd(AllianceChatRoomId.Main)));
                Assert.True(Commands.Ok(new AutoRefreshCmd()));
                Assert.Null(AppModel.Chat.GetRoom(officers));

                var chat = new ChatContext();
                ((IContext)AppViewModel.MainScene.Context.Chat).Enable();
                ((IContext)chat).Enable();
                chat.SelectTab((int)ChatTab.Alliance);
                // Runs queued refreshes until at least one alliance message has reached the form.
                Main.Until(() => AppViewModel.RefreshQueue.TryRefresh() && chat.Messages.AllianceChatMessages.Count > 0);
                // Exactly one message in the alliance tab must come from user 1002; tapping it
                // opens his card.
                chat.Messages.AllianceChatMessages.List.Single(m => m.AuthorId.Value == 1002).OnClick();
                var card = Screens.Opened<ChatUserContext>();
                // The leader's card offers banning, which the rest of the test relies on.
                Assert.True(card.ShowBanButton.Value);

                // The same button bans and unbans. The first tap bans, and the ban is recorded in
                // the Common room on the server, not in the room made above.
                card.OnBanClick();
                Main.Until(() => AppViewModel.RefreshQueue.TryRefresh() && card.IsBanned.Value);
                Assert.Contains(1002L, OnServer(id).ChatData.Rooms[(int)AllianceChatRoomId.Common].BannedMembers.Keys);
                // The second tap lifts the ban, leaving the Common room with no banned members.
                card.OnBanClick();
                Main.Until(() => AppViewModel.RefreshQueue.TryRefresh() && !card.IsBanned.Value);
                Assert.Empty(OnServer(id).ChatData.Rooms[(int)AllianceChatRoomId.Common].BannedMembers);
            }, typeof(ChatUserPopup)));
        }
    }
}

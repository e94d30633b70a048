using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Effects.Commands;
using Assets.Model.Base.Gameplay.Inventory.Commands;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Virality;
using Game.Tests.Quests;
using Xunit;

namespace Game.Tests.Social
{
    /// <summary>J47-J49: news, virality and another player's profile at the server stand-in.</summary>
    public class SocialTests
    {
        /// <summary>J47: the sign-in brings the news unread; one read rides on the next request and stays read.</summary>
        [Fact]
        public void ReadNewsStaysRead()
        {
            Main.AtServer(port =>
            {
                using (var user = AppModel.EditUser())
                {
                    Assert.Equal(2, user.Messages.GetGlobalMessagesUnreadCount());
                    user.Messages.MarkGlobalMessageAsRead(user.Messages.GlobalMessages.Single(m => m.Header == "Tournament starts").Id);
                }
                Main.Execute(new RemoveFinishedStatesCmd());

                Main.SignInAt(port);
                using (var user = AppModel.ReadUser())
                    Assert.Equal(new[] { 12 }, user.RawGameData.GlobalMessagesData.UnreadMessageIds);
            });
        }

        /// <summary>The info tab of the virality form, refreshed as the form shows it.</summary>
        private class InfoTab : ViralityInfoTabContext
        {
            public void Load() { using (var user = AppModel.ReadUser()) Refresh(user); }
        }

        /// <summary>J48: the invite blocks show their achievements, whose waiting prize is taken; the share link is set.</summary>
        [Fact]
        public void InviteRewardIsTaken()
        {
            QuestTests.AtServer(() =>
            {
                Assert.False(string.IsNullOrEmpty(AppModel.Settings.Features.Share.Link));
                new InfoTab().Load();
                double gold;
                using (var user = AppModel.ReadUser()) gold = user.Resources.Raw.GoldMoney;

                Main.Execute(new ReadAchievementCmd(AchievementTypeId.FriendsRegistered, 1));
                using (var user = AppModel.ReadUser())
                {
                    Assert.False(user.Stats.Achievements.Single(a => a.TypeId == AchievementTypeId.FriendsRegistered).IsPrizeAvailable);
                    Assert.Equal(10, Math.Floor(user.Resources.Raw.GoldMoney - gold));
                }
            });
        }

        /// <summary>J48: the invite block's reward shows the same gold each time it is shown.</summary>
        [Fact]
        public void InviteRewardGoldStaysTheSameOnEachShow()
        {
            QuestTests.AtServer(() =>
            {
                using (var user = AppModel.ReadUser())
                {
                    var first = ViralityHelper.GetAchievementReward(user, AchievementTypeId.FriendsRegistered).Single(t => t.Resource == ResourceTypeId.GoldMoney).DoubleValue;
                    var again = ViralityHelper.GetAchievementReward(user, AchievementTypeId.FriendsRegistered).Single(t => t.Resource == ResourceTypeId.GoldMoney).DoubleValue;
                    Assert.Equal(10, first);
                    Assert.Equal(first, again);
                }
            });
        }

        /// <summary>J49: another player's profile comes with that player's game data; the ratings screen's notes keep the players' map position, alliance and rank.</summary>
        [Fact]
        public void AnotherPlayersProfileIsLoadedAndKeptAfterTheRatings()
        {
            QuestTests.AtServer(() =>
            {
                // Known by its note, as the map around the player gives it.
                AppModel.UserNotes.Update(Json.JsonMain.FromJsonStr<UserNote>("{\"i\":2001,\"g\":0,\"a\":\"Outpost\",\"l\":5}"));
                var visit = new GetUserGameDataCmd(2001);
                Main.Execute(visit);
                Assert.Equal(2001, visit.Response.Dto.UserId);
                Assert.Equal("Outpost", visit.Response.Dto.GameData.Sector.Name);

                Main.Execute(new GetRatingTopCmd(RatingType.UserAttacker, RatingPeriod.AllTime, 0, 0, 0, 50));
                Assert.Equal(122, AppModel.UserNotes[2001].MapPos.X);
                Assert.Equal(4001, AppModel.UserNotes[1002].AllianceId);
                Assert.Equal(AllianceMemberRankId.Deputy, AppModel.UserNotes[1002].AllianceRankId);
            });
        }
    }
}

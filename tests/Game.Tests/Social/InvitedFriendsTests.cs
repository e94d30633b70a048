using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Invitation;
using Assets.Model.Base.Gameplay.Stats.Commands;
using Assets.ViewModel.Base.Forms.Virality;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests.Social
{
    /// <summary>J48 for a player who leads an alliance: the invited friends and their invitation to it.</summary>
    public class InvitedFriendsTests
    {
        /// <summary>The invited friends tab, refreshed as the virality form shows it.</summary>
        private class FriendsTab : InvitedFriendsTabContext
        {
            public void Load() { using (var user = AppModel.ReadUser()) Refresh(user); }
        }

        /// <summary>The received gifts tab, refreshed as the virality form shows it.</summary>
        private class GiftsTab : ViralityGivenGiftsTabContext
        {
            public void Load() { using (var user = AppModel.ReadUser()) Refresh(user); }
        }

        /// <summary>
        /// The friend the player invited is listed by the note the sign-in brings, is invited into the player's
        /// alliance (the Northern Guard, which the player leads), and the invite reward is paid. With Facebook
        /// connected, the gifts received are taken and gifts sent back to their senders, as the server keeps them.
        /// </summary>
        [Fact]
        public void InvitedFriendIsListedAndInvitedToTheAlliance()
        {
            Commands.AtServer(() =>
            {
                Main.WithoutAutoRefresh();
                Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance; });
                var tab = new FriendsTab();
                tab.Load();
                var friend = Enumerable.Single<InvitedFriendItemContext>(tab.Friends);
                Assert.Equal(2001, friend.UserNote.UserId);
                Assert.True(friend.ShowInvitationButton.Value);

                friend.OnInviteToAlliance();
                Main.Until(() => !friend.ShowInvitationButton.Value);
                using (var user = AppModel.ReadUser())
                    Assert.Contains(user.Alliance.Membership.Invitations, i => i.UserId == 2001);

                new ConnectToFacebookControlContext().OnFBCLick();
                Main.Until(() => AppModel.Social.Facebook.Notes[100000000000003L] != null && AppModel.Social.Facebook.Notes[100000000000003L].SocialId == "um1002");
                var gifts = new GiftsTab();
                gifts.Load();
                Assert.Equal(2, gifts.Items.Count);
                double gold, uranium;
                using (var user = AppModel.ReadUser()) uranium = user.Resources.Raw.Uranium;
                gifts.ClaimAndSend();
                Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Stats.FreeGifts.SentToSocialIdsToday.Count == 2; });
                // A second send, as the gifts-for-friends tab makes it: each receiver stays in the sent list once.
                Main.Execute(new SendFreeGiftsCmd(new List<string> { "um2001" }, false, "1"));
                using (var user = AppModel.ReadUser()) Assert.Equal(2, user.Stats.FreeGifts.SentToSocialIdsToday.Count);

                using (var user = AppModel.ReadUser()) gold = user.Resources.Raw.GoldMoney;
                // A user command answered with the stored user data (a full refresh).
                Assert.True(Commands.Ok(new ReadAchievementCmd(AchievementTypeId.FriendsRegistered, 1)));
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(10, Math.Floor(user.Resources.Raw.GoldMoney - gold));
                    Assert.Empty(user.Stats.FreeGifts.Gifts);
                    Assert.Equal(new[] { "um1002", "um2001" }, user.Stats.FreeGifts.SentToSocialIdsToday.OrderBy(id => id));
                    Assert.Equal(200, Math.Round(user.Resources.Raw.Uranium - uranium));
                }
            });
        }

        /// <summary>J48: the invitations the server sends again unchanged give the same state hash.</summary>
        [Fact]
        public void SameInvitationsGiveTheSameHash()
        {
            const string invitations = "{\"a\":[{\"i\":\"um2001\",\"u\":2001,\"n\":\"Outpost\",\"d\":\"2026-11-20T12:00:00Z\",\"c\":1}],\"r\":[],\"i\":1}";
            Assert.Equal(Json.JsonMain.FromJsonStr<UserInvitationData>(invitations).CalcHash(),
                Json.JsonMain.FromJsonStr<UserInvitationData>(invitations).CalcHash());
        }

        /// <summary>J48: a single received gift makes a list with items, so it can be claimed.</summary>
        [Fact]
        public void SingleReceivedGiftCanBeClaimed()
        {
            Main.Run(() =>
            {
                Main.SignIn(world => ((JArray)world["user"]["g"]["pd"]["fg"]["g"]).RemoveAt(1));
                var gifts = new GiftsTab();
                gifts.Load();
                Assert.Equal(1, gifts.Items.Count);
                Assert.True(gifts.HasItems.Value);
            });
        }
    }
}

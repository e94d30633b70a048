using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.ViewModel.Base.Forms.Virality;
using Xunit;

namespace Game.Tests.Social
{
    /// <summary>J48 for a player who leads an alliance: the invited friends and their invitation to it (issue 25).</summary>
    public class InvitedFriendsTests
    {
        /// <summary>The invited friends tab, refreshed as the virality form shows it.</summary>
        private class FriendsTab : InvitedFriendsTabContext
        {
            public void Load() { using (var user = AppModel.ReadUser()) Refresh(user); }
        }

        /// <summary>
        /// The friend the player invited is listed by the note the sign-in brings, is invited into the player's
        /// alliance (the Northern Guard, which the player leads), and the invite reward is paid.
        /// </summary>
        [Fact]
        public void InvitedFriendIsListedAndInvitedToTheAlliance()
        {
            Commands.AtServer(() =>
            {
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

                double gold;
                using (var user = AppModel.ReadUser()) gold = user.Resources.Raw.GoldMoney;
                Assert.True(Commands.Ok(new ReadAchievementCmd(AchievementTypeId.FriendsRegistered, 1)));
                using (var user = AppModel.ReadUser()) Assert.Equal(10, Math.Floor(user.Resources.Raw.GoldMoney - gold));
            });
        }
    }
}

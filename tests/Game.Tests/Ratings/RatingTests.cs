using System.Linq;
using Assets.Dependencies.Build;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Ratings;
using Game.Tests.Quests;
using Xunit;

namespace Game.Tests.Ratings
{
    /// <summary>J59 and J61: leaderboards from the stand-in's players and alliances, and the rate settings (issue 25).</summary>
    public class RatingTests
    {
        /// <summary>J59: the top lists the rated players best first, the player's own place follows it, and the alliance search finds by name, the player's new alliance too.</summary>
        [Fact]
        public void LeaderboardsAndAllianceSearchAreFilled()
        {
            QuestTests.AtServer(() =>
            {
                var top = new GetRatingTopCmd(RatingType.UserAttacker, RatingPeriod.AllTime, 0, 0, 0, 50);
                Main.Execute(top);
                Assert.Equal(new long[] { 1002, 1001, 2001 }, top.Response.Dto.TopItems.Select(i => i.EntityId));

                var own = new GetUserRatingsCmd(AppModel.UserId);
                Main.Execute(own);
                Assert.Equal(2, own.Response.Dto.AttackerRating.AllTimePlace);

                var search = new FindAlliancesRatingCmd("guard", 0, 50);
                Main.Execute(search);
                Assert.Equal(new long[] { 4001 }, search.Response.Dto.Tops[14].Items.Select(i => i.EntityId));
                Assert.Equal(new[] { 0 }, search.Response.Dto.Tops[14].ItemPositions);

                // An alliance the player made is rated and found too.
                Commands.CreateAlliance("Iron Wolves", "IW");
                search = new FindAlliancesRatingCmd("Wolves", 0, 50);
                Main.Execute(search);
                using (var user = AppModel.ReadUser())
                    Assert.Equal(new[] { user.Alliance.Id }, search.Response.Dto.Tops[14].Items.Select(i => i.EntityId));
            });
        }

        /// <summary>J61: the sign-in turns the rate settings on (below 4 stars goes to support) and the store link is set.</summary>
        [Fact]
        public void RateSettingsSendLowRatingsToSupport()
        {
            QuestTests.AtServer(() =>
            {
                Assert.True(AppModel.Settings.Features.Rate.Enabled);
                Assert.Equal(4, AppModel.Settings.Features.Rate.RateLevel);
                Assert.False(string.IsNullOrEmpty(BuildSettings.UpdateUrl));
            });
        }
    }
}

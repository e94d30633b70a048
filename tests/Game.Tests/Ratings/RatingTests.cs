using System.Linq;
using Assets.Dependencies.Build;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.Ratings.Tournaments;
using Assets.ViewModel.Base.Forms.Ratings;
using Game.Tests.Quests;
using Xunit;

namespace Game.Tests.Ratings
{
    /// <summary>J59 and J61: leaderboards from the stand-in's players and alliances, and the rate settings.</summary>
    public class RatingTests
    {
        /// <summary>J59: the top lists the rated players best first, the player's own place follows it, and the alliance search finds by name and the player's own alliance by its id.</summary>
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

                // The player's own alliance (the Northern Guard it leads) is found on its page, as the alliances tab finds it.
                long alliance;
                using (var user = AppModel.ReadUser()) alliance = user.Alliance.UserAllianceId.Value;
                var page = new FindAllianceRatingCmd(alliance, 50);
                Main.Execute(page);
                Assert.Contains(alliance, page.Response.Dto.Tops[14].Items.Select(i => i.EntityId));
            });
        }

        /// <summary>J59: the own alliance's ranking page numbers its rows one after another from the page start.</summary>
        [Fact]
        public void OwnAlliancePageRowsHaveConsecutivePlaces()
        {
            QuestTests.AtServer(() =>
            {
                var tab = new AlliancesDataContext();
                tab.ShowMyAllianceRating();
                Main.Until(() => tab.RatingItems.Count > 1);
                Assert.Equal(new[] { 0, 1 }, tab.RatingItems.Take(2).Select(i => i.PlaceIndex.Value));
            });
        }

        /// <summary>J59: prizes asked for again come from those kept, for each rating type asked.</summary>
        [Fact]
        public void PrizesAskedAgainComeFromThoseKept()
        {
            QuestTests.AtServer(() =>
            {
                Main.Execute(new GetRatingsPrizesCmd(RatingType.UserAttacker, RatingType.UserDefender));
                var again = new GetRatingsPrizesCmd(RatingType.UserAttacker, RatingType.UserDefender);
                Main.Execute(again);
                Assert.Equal(new[] { RatingType.UserAttacker, RatingType.UserDefender }, again.Response.Dto.Select(o => o.RatingType));
                Assert.All(again.Response.Dto, o => Assert.Equal(3, o.Prizes.Count));
            });
        }

        /// <summary>J58: one alliance's standing in a tournament is asked for that alliance and comes back at its place.</summary>
        [Fact]
        public void AllianceStandingInATournamentIsItsOwn()
        {
            QuestTests.AtServer(() =>
            {
                var standing = new GetAllianceInTournamentRating(4001, 20001);
                Main.Execute(standing);
                Assert.Equal(new long[] { 4001 }, standing.Response.Dto.Tops.Values.Single().Items.Select(i => i.EntityId));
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

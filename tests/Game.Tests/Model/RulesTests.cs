using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Network.GameServer.Managers;
using Xunit;

namespace Game.Tests.Model
{
    /// <summary>
    /// The rules that buying and building rest on.
    /// </summary>
    public class RulesTests
    {
        /// <summary>A price is affordable when each resource it asks for is there; other balances do not count.</summary>
        [Fact]
        public void PriceIsCheckedOnlyOnTheResourcesItUses()
        {
            // The first balance is negative, yet a price that asks nothing of it is still
            // affordable.
            var account = new Resources(-5, 100, 10, 0);

            Assert.True(account.CanSubstract(Resources.FromMoney(100)));
            // One short on a single resource (11 asked, 10 held) refuses the whole price.
            Assert.False(account.CanSubstract(new Resources(0, 100, 11, 0)));
            Assert.False(account.CanSubstract(Resources.FromGoldMoney(1)));

            // Substract returns a new value and leaves the account as it was; adding the price
            // back gives the start again.
            var left = Resources.Substract(account, new Resources(0, 40, 10, 0));
            Assert.Equal(new Resources(-5, 60, 0, 0), left);
            Assert.Equal(100, account.Money);
            Assert.Equal(new Resources(-5, 100, 10, 0), left.Add(new Resources(0, 40, 10, 0)));
        }

        [Fact]
        public void ServerTimeRunsOnFromTheLastServerValue()
        {
            var time = new ServerTimeManager();
            // Before any server value is set, reading the time throws.
            Assert.Throws<InvalidOperationException>(() => time.UtcNow);

            var server = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            time.UtcNow = server;
            var now = time.UtcNow;
            // The five-second band allows for time passing after the set, so the clock runs on
            // from the server's value.
            Assert.InRange(now, server, server.AddSeconds(5));
        }

        /// <summary>Progress and time left of a construction follow the server's clock.</summary>
        [Fact]
        public void ConstructionProgressAndLeftTimeFollowServerTime()
        {
            var now = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            AppModel.ServerTime.UtcNow = now;

            var running = new ConstructionObjInfo { ConstructionStartTime = now.AddMinutes(-30), ConstructionFinishTime = now.AddMinutes(90) };
            // 30 of 120 minutes gone is 25 percent; the band allows for time passed since now was
            // set.
            Assert.InRange(running.Progress.Value, 24.9f, 25.1f);
            Assert.InRange(running.LeftTime.Value, TimeSpan.FromMinutes(89.9), TimeSpan.FromMinutes(90));
            Assert.True(running.IsInProgress);

            // A finish already past gives 100 percent and zero time left.
            var overdue = new ConstructionObjInfo { ConstructionStartTime = now.AddMinutes(-30), ConstructionFinishTime = now.AddMinutes(-1) };
            Assert.Equal(100f, overdue.Progress);
            Assert.Equal(TimeSpan.Zero, overdue.LeftTime);

            // Without start and finish times there is no progress to report, so both read null.
            var idle = new ConstructionObjInfo { Level = 3 };
            Assert.False(idle.IsInProgress);
            Assert.Null(idle.LeftTime);
            Assert.Null(idle.Progress);
        }
    }
}

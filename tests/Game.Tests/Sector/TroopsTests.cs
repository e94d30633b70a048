using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.AutoRefresh;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Units.Payloads;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
using Newtonsoft.Json.Linq;
using Xunit;
using static Game.Tests.Sector.Server;

namespace Game.Tests.Sector
{
    /// <summary>J20-J24: troops trained, bought, healed, sent to the bunker and back and to a target, and a march sped up and cancelled.</summary>
    public class TroopsTests
    {
        private static void Send(long target, TroopsOrderId order, int count)
        {
            Exec(new UnitSendCmd(AppModel.UserId, target, null, new TroopsPayload { Order = order, Troops = new Troops(1, count) }));
        }

        private static Unit March()
        {
            using (var user = AppModel.ReadUser()) return user.Units.Get().Single(u => u.TargetUserId == 2001);
        }

        [Fact]
        public void J20_TroopsAreQueuedAndBoughtForGold()
        {
            Play(() =>
            {
                using (var user = AppModel.ReadUser()) Assert.Equal(4, user.ConstructionData.TroopsQueueHoursLimit[0]);
                Exec(new BuyTroopsCmd(SceneObjectFactory.MakeBuyingTroops(StaticData.GetObjectType(1), 3)));
                Exec(new BuyBlackMarketOfferCmd(1, 5));
                using (var user = AppModel.ReadUser())
                {
                    var order = user.Troops.Factory.Orders.Single();
                    Assert.Equal(3, order.TotalCount);
                    Assert.Equal(5, user.Units.GetTroopsInBunkerAmount());
                    Assert.Equal(490, user.Resources.Raw.GoldMoney);
                }
            });
        }

        [Fact]
        public void J21_WoundedAreHealedForTheirPriceAndFree()
        {
            Play(() =>
            {
                Exec(new BuyResurrectionCmd(new Troops(1, 2)));
                Exec(new BuyFreeResurrectionCmd(new Troops(1, 4)));
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(496, user.Resources.Raw.GoldMoney);
                    Assert.Equal(4, user.Troops.Losses.Single().Losses.CountByType[1]);
                    Assert.InRange((user.Troops.Losses.Single().ExpirationDate - AppModel.ServerTime.UtcNow).TotalDays, 1.9, 2);
                    Assert.Equal(6, user.Units.GetTroopsInBunkerAmount());
                }
            });
        }

        [Fact]
        public void J22_TroopsMarchToTheBunkerAndBack()
        {
            Play(() =>
            {
                Send(AppModel.UserId, TroopsOrderId.Bunker, 5);
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(35, user.Troops.Get().CountByType[1]);
                    Assert.NotEmpty(user.Sector.GetBuildings(150, 1));
                }
                // A return from the bunker comes back as the bunker unit moving home, out of the bunker at once.
                Send(AppModel.UserId, TroopsOrderId.Return, 2);
                using (var user = AppModel.ReadUser()) Assert.Equal(3, user.Units.GetTroopsInBunkerAmount());
                Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Troops.Get().CountByType[1] == 37; });
            });
        }

        /// <summary>J22: a strategy troop's bunker share is shown with the support room of the troops in the bunker.</summary>
        [Fact]
        public void J22_TheBunkerShareOfAStrategyTroopHasItsOwnSupportRoom()
        {
            Main.Run(() =>
            {
                // The armoured unit (5) as a strategy troop: room for 10 infantry per unit.
                Main.SignIn(world => ((JArray)world["staticData"]["sot"]).Single(t => (int)t["i"] == 5)["ti"]["s"] = JObject.Parse("{\"c\":10,\"a\":[{\"t\":1,\"b\":0.5}],\"d\":[],\"i\":[]}"));
                var kind = new TroopsKindIdContext();
                using (var user = AppModel.ReadUser())
                    kind.Set(user, new TroopsKindIdContext.Params
                    {
                        Troops = new Dictionary<SceneObjectType, TroopsCount> { { StaticData.GetObjectType(5), new TroopsCount { TotalCount = 10 } } },
                        KindId = TroopsKindId.Attacking,
                        TroopsUsageType = TroopsUsageType.Info,
                        BunkerTroops = new Dictionary<int, long> { { 5, 4 } }
                    });
                // 4 in the bunker, 6 outside it.
                Assert.Equal(new long[] { 40, 60 }, kind.StrategyTroopsList.Select(t => t.StrategyTroop.MaxCapacity.Value));
            });
        }

        [Fact]
        public void J23_TroopsMarchToATarget()
        {
            Play(() =>
            {
                using (var user = AppModel.ReadUser()) Assert.Equal(500, user.Units.GetTroopsLimitConsumption(2001));
                Send(2001, TroopsOrderId.Robbery, 5);
                var march = March();
                Assert.True(march.UnitId > 0 && march.OwnerUserId == AppModel.UserId);
                Assert.Equal(TimeSpan.FromMinutes(10), march.StateMovingForward.ArrivalTime - march.StateMovingForward.DepartureTime);
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(35, user.Troops.Get().CountByType[1]);
                    Assert.Equal(2, user.Units.RobberyCounter);
                }
            });
        }

        /// <summary>J23: the server's unit speed coefficient, written with a decimal point, is read the same on a device whose number format writes a decimal comma (German).</summary>
        [Fact]
        public void J23_TheUnitSpeedCoefficientIsReadAlikeOnAGermanDevice()
        {
            Main.Run(() =>
            {
                var culture = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    Main.SignIn(world => ((JArray)world["signIn"]["z"]).Add("unit_speed_coefficient:1.5"));
                    Assert.Equal(1.5, AppModel.Settings.Features.UnitSpeedCoefficient);
                }
                finally { CultureInfo.CurrentCulture = culture; }
            });
        }

        /// <summary>J23: a caravan sent to an alliance member takes its resources at the server: a new sign-in brings the caravan and the resources left.</summary>
        [Fact]
        public void J23_ASentCaravanStaysAfterANewSignIn()
        {
            Main.AtServer(port =>
            {
                using (var user = AppModel.ReadUser()) Assert.Equal(1000, user.Units.CaravanCapacity);
                Exec(new UnitSendCmd(AppModel.UserId, 1002, new TradingPayload { NumberOfCaravans = 1, CaravanSpeed = 10, Resources = new Resources { Uranium = 300 } }, null));
                Main.SignInAt(port);
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(300, user.Units.Get().Single(u => u.TargetUserId == 1002).TradingPayload.Resources.Uranium);
                    Assert.InRange(user.Resources.Raw.Uranium, 4700, 4710);
                }
            });
        }

        /// <summary>J22, J23: a robbery, troops sent to the bunker and some back are stored at the server: a new sign-in brings the march, the troops where they went and one robbery fewer.</summary>
        [Fact]
        public void J23_ASentMarchAndTheBunkerTroopsStayAfterANewSignIn()
        {
            Main.AtServer(port =>
            {
                Send(2001, TroopsOrderId.Robbery, 5);
                Send(AppModel.UserId, TroopsOrderId.Bunker, 5);
                Send(AppModel.UserId, TroopsOrderId.Return, 2);
                Main.SignInAt(port);
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(5, March().TroopsPayload.Troops.CountByType[1]);
                    Assert.Equal(32, user.Troops.Get().CountByType[1]);
                    Assert.Equal(3, user.Units.GetTroopsInBunkerAmount());
                    Assert.Equal(2, user.Units.RobberyCounter);
                }
            });
        }

        [Fact]
        public void J24_TheStoredMarchIsSpedUpAndCancelled()
        {
            Play(() =>
            {
                // The player's march in the stored data left at sign-in.
                Func<Unit> stored = () => { using (var user = AppModel.ReadUser()) return user.Units.Get().Single(u => u.TargetUserId == 2002); };
                UserRef<Unit> march;
                using (var user = AppModel.ReadUser()) march = new UserRef<Unit>(user, stored());
                Exec(new ApplyMovementBoostCmd(march, 701));
                Assert.InRange((stored().StateMovingForward.ArrivalTime - DateTime.UtcNow).TotalMinutes, 4.5, 5.1);
                Exec(new UnitCancelCmd(march));
                Assert.True(stored().StateMovingForward.Canceling);
                // The next refresh carries the march turned back.
                Main.Execute(new AutoRefreshCmd());
                Assert.NotNull(stored().StateMovingBack);
            });
        }
    }
}

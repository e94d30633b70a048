using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Effects.Commands;
using Assets.Model.Base.Gameplay.Inventory.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Vip;
using Assets.ViewModel.Base.Forms.Bank;
using Assets.ViewModel.Base.Popups;
using Game.Tests.Quests;
using Xunit;

namespace Game.Tests.Shop
{
    /// <summary>J51-J54: the black market, my items, VIP and blue light and the special offer packs at the server stand-in.</summary>
    public class ShopTests
    {
        private static double Gold()
        {
            using (var user = AppModel.ReadUser()) return user.Resources.Raw.GoldMoney;
        }

        /// <summary>J52: a resource kit is bought at the static price and used for its resources.</summary>
        [Fact]
        public void ResourceKitIsBoughtAndUsed()
        {
            QuestTests.AtServer(() =>
            {
                var gold = Gold();
                double uranium;
                using (var user = AppModel.ReadUser()) uranium = user.Resources.Raw.Uranium;
                int kits;
                using (var user = AppModel.ReadUser()) kits = user.BlackMarket.BoughtItems.Count(i => (int)i.TypeId == 2020);
                Main.Execute(new BuyBlackMarketItemCmd(2020));
                Assert.Equal(gold - 20, Gold());
                Main.Execute(new ActivateBlackMarketItemCmd(2020));
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(kits, user.BlackMarket.BoughtItems.Count(i => (int)i.TypeId == 2020));
                    Assert.Equal(1000, Math.Floor(user.Resources.Raw.Uranium - uranium));
                }
            });
        }

        /// <summary>J53: a bought production boost used from my items runs its duration from now.</summary>
        [Fact]
        public void UsedBoostRunsItsDurationFromNow()
        {
            QuestTests.AtServer(() =>
            {
                Main.Execute(new BuyBlackMarketItemCmd(203));
                Main.Execute(new ActivateBlackMarketItemCmd(203));
                using (var user = AppModel.EditUser())
                {
                    var boost = user.ConstructionData.GetMiningBoost(user.BlackMarket.GetBoostType(StaticData.Current.BlackMarketData.GetType(203)));
                    Assert.InRange((boost.Until - AppModel.ServerTime.UtcNow).TotalHours, 23.9, 24.1);
                }
            });
        }

        /// <summary>J52: an owned attack bonus item used is active at its power for its duration from now.</summary>
        [Fact]
        public void UsedEffectItemRunsItsDurationFromNow()
        {
            QuestTests.AtServer(() =>
            {
                Main.Execute(new ActivateEffectItemCmd(11507, AppModel.UserId));
                using (var user = AppModel.ReadUser())
                {
                    var effect = user.Effect.GetActiveEffect(EffectTypeId.UserAttackPowerBonus, AppModel.UserId);
                    Assert.Equal(10, effect.ActiveState.Power);
                    Assert.InRange((effect.ActiveState.Until - AppModel.ServerTime.UtcNow).TotalHours, 23.9, 24.1);
                }
            });
        }

        /// <summary>The blue-light popup as the main scene opens it for a won bonus, refreshed as when it opens.</summary>
        private class BlueLight : BlueLightPopupContext
        {
            public void Load()
            {
                SetState(new State());
                using (var user = AppModel.ReadUser()) Refresh(user);
            }
        }

        /// <summary>
        /// J54: VIP is on and a blue-light event runs; its won bonus (which only a paid deposit brings, so the test
        /// adds it as the refresh would) is shown in the popup, taken off the event and its chest opened for its prize.
        /// VIP points bought with gold and used raise the VIP level, kept at the server; the chest's troops are there
        /// after a new sign-in.
        /// </summary>
        [Fact]
        public void BlueLightBonusIsTakenAndItsChestOpened()
        {
            Main.AtServer(port =>
            {
                double money;
                using (var user = AppModel.EditUser())
                {
                    Assert.True(VipWrapper.VipFeatureEnabled(user));
                    money = user.Resources.Raw.Money;
                    user.Bluelight.AddBonus(user.Bluelight.GetActive().EventId, (BlackMarketItemId)12001);
                }
                var popup = new BlueLight();
                popup.Load();
                Assert.Equal("Bluelight chest", (string)popup.Name);
                popup.OnOpenChest();
                Main.Until(() => popup.Opened.Value);
                using (var user = AppModel.ReadUser())
                {
                    Assert.Empty(user.Bluelight.GetActive().ObtainedBonusIds);
                    Assert.DoesNotContain(user.BlackMarket.BoughtItems, i => i.Id == 4);
                    Assert.Equal(1000, Math.Floor(user.Resources.Raw.Money - money));
                }

                var gold = Gold();
                Main.Execute(new BuyBlackMarketItemCmd(606));
                Assert.Equal(gold - 20, Gold());
                Main.Execute(new ActivateBlackMarketItemCmd(606));
                using (var user = AppModel.ReadUser()) Assert.Equal(1, user.Vip.VipLevel);
                var visit = new GetUserGameDataCmd(AppModel.UserId);
                Main.Execute(visit);
                Assert.Equal(100, visit.Response.Dto.GameData.VipData.VipPoints);
                Main.SignInAt(port);
                using (var user = AppModel.ReadUser()) Assert.Equal(45, user.Troops.Get().CountByType[1]);
            });
        }

        /// <summary>The first-deposit pack, as the special offer form shows it.</summary>
        private class Pack : AggressivePackContext
        {
            public void Load()
            {
                using (var user = AppModel.ReadUser())
                {
                    Set(user, Assets.Model.Base.Gameplay.UserRef.Make(user, user.Quests.GetFirstDepositStates().First()), true, null);
                    Refresh(user);
                }
            }
        }

        /// <summary>J51: the special offer pack goes to the store, which answers unpaid: no gold is given.</summary>
        [Fact]
        public void SpecialOfferPackStaysUnpaid()
        {
            QuestTests.AtServer(() =>
            {
                var gold = Gold();
                var pack = new Pack();
                pack.Load();
                Assert.Equal("4.99 USD", (string)pack.Price);
                pack.OnGetPack();
                Assert.False(AppModel.Payments.IsBusy);
                Assert.Equal(gold, Gold());
            });
        }

        /// <summary>J52: the missing-resources popup, opened again while open for gold alone, sends to the bank, not to the money kits it showed first.</summary>
        [Fact]
        public void MissingGoldAfterMissingMoneyOffersTheBank()
        {
            QuestTests.AtServer(() =>
            {
                var popup = new PurchaseConfirmationContext();
                popup.SetState(PurchaseConfirmationContext.State.MakeMissingResources(Assets.Model.Base.Gameplay.Common.Resources.FromMoney(100)));
                popup.SetState(PurchaseConfirmationContext.State.MakeMissingResources(Assets.Model.Base.Gameplay.Common.Resources.FromGoldMoney(50)));
                Assert.Equal("Not enough gold.", (string)popup.Text);
            });
        }

        /// <summary>J19: a level is not bought with less gold than its price: the gold and the level stay.</summary>
        [Fact]
        public void LevelIsNotBoughtWithoutEnoughGold()
        {
            QuestTests.AtServer(() =>
            {
                Main.WithoutAutoRefresh();
                int level;
                using (var user = AppModel.EditUser())
                {
                    user.Resources.Substract(Assets.Model.Base.Gameplay.Common.Resources.FromGoldMoney(user.Resources.Raw.GoldMoney - 10));
                    level = user.Experience.Level;
                }
                Main.Execute(new BuyExperienceCmd());
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(level, user.Experience.Level);
                    Assert.Equal(10, user.Resources.Raw.GoldMoney);
                }
            });
        }

        /// <summary>J52: a drawing offer whose drawing type has no parts info is shown disabled, without parts.</summary>
        [Fact]
        public void DrawingWithoutPartsInfoIsShownDisabled()
        {
            QuestTests.AtServer(() =>
            {
                StaticData.GetDrawingForTechnology(1051).DrawingInfo = null;
                var drawing = new Assets.ViewModel.Base.Forms.BlackMarket.BlackCrystals.BlackMarketDrawingContext();
                using (var user = AppModel.ReadUser()) drawing.Set(user, 1051);
                Assert.False(drawing.IsEnabled.Value);
                Assert.Equal("", (string)drawing.AdditionalDesctiption);
            });
        }

        /// <summary>The shop's items tab, refreshed as when the black market opens on it.</summary>
        private class ItemsTab : Assets.ViewModel.Nords.Forms.BlackMarket.NordsItemsTabContext
        {
            public void Load()
            {
                using (var user = AppModel.ReadUser()) Refresh(user);
            }
        }

        /// <summary>J52: with auto-hide off, the army group shows at the first opening for the recall orders on offer.</summary>
        [Fact]
        public void ArmyGroupShowsRecallOrdersAtFirstOpening()
        {
            Main.Run(() =>
            {
                Main.SignIn(world => ((Newtonsoft.Json.Linq.JArray)world["signIn"]["z"]).First(f => (string)f == "unit_autohide_enabled").Remove());
                var tab = new ItemsTab();
                tab.Load();
                Assert.Empty(tab.AutoHideItems);
                Assert.NotEmpty(tab.CancelUnitItemsCollection);
                Assert.True(tab.ForArmyGroupVisibility.Value);
            });
        }

        /// <summary>A troop offer row of the black market, refreshed as its queue does.</summary>
        private class TroopOffer : Assets.ViewModel.Base.Forms.BlackMarket.TroopItems.BlackMarketTroopsItemContext
        {
            public void Load()
            {
                using (var user = AppModel.ReadUser()) Refresh(user);
            }
        }

        /// <summary>A strategy troop offer row of the black market, refreshed as its queue does.</summary>
        private class StrategyTroopOffer : Assets.ViewModel.Base.Forms.BlackMarket.TroopItems.BlackMarketStrategyTroopsItemContext
        {
            public void Load()
            {
                using (var user = AppModel.ReadUser()) Refresh(user);
            }
        }

        /// <summary>J52: troop and strategy troop offers locked below their level open when the player reaches it, gold unchanged.</summary>
        [Fact]
        public void TroopOffersOpenAtTheRequiredLevel()
        {
            Main.Run(() =>
            {
                Main.SignIn();
                int level;
                using (var user = AppModel.ReadUser()) level = user.Experience.Level;
                StaticData.Current.BlackMarketData.TroopsMinimalUserLevel = level + 1;
                StaticData.Current.BlackMarketData.StrategyTroopsMinimalUserLevel = level + 1;
                var offer = new TroopOffer();
                offer.Set(new Assets.ViewModel.Base.Forms.BlackMarket.BlackMarketItemBaseContext.Parameters(1) { Type = StaticData.GetObjectType(1) });
                var strategyOffer = new StrategyTroopOffer();
                strategyOffer.Set(StaticData.GetObjectType(1));
                offer.Load();
                strategyOffer.Load();
                Assert.False(offer.IsAvailable.Value);
                Assert.False(strategyOffer.IsAvailable.Value);
                using (var user = AppModel.EditUser()) user.RawGameData.Account.Level = level + 1;
                offer.Load();
                strategyOffer.Load();
                Assert.True(offer.IsAvailable.Value);
                Assert.True(strategyOffer.IsAvailable.Value);
            });
        }
    }
}

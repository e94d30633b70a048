/*
 * Computes gold and resource prices for one player's shop actions and answers two related
 * questions: whether a requirement is met and whether a job can still be cancelled. The priced
 * actions are building levels (with fixed offers, a repeat-build coefficient and artifact
 * discounts), instant completion of buildings, technologies, skills, inventory items, troop orders
 * and daily quests, unit return, experience, resurrection and black-market goods. Most time-based
 * prices go through CalcSquare. CalcSquare gets an hourly rate from the configured hours/price
 * tables in CalcPricePerHourSquare, multiplies it by the hours and clamps and rounds the result in
 * NormalizePrice. Inputs come from the UserWrapper, the construction and artifact data captured in
 * the constructor, StaticData.Current and server time, and each price is returned as a Resources
 * value.
 */
namespace Assets.Model.Base.Gameplay.Shop
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Assets.Model.Base.Common;
    using Assets.Model.Base.Common.Settings;
    using Assets.Model.Base.Gameplay.Artifacts;
    using Assets.Model.Base.Gameplay.Common;
    using Assets.Model.Base.Gameplay.Common.SceneObjects;
    using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
    using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
    using Assets.Model.Base.Gameplay.Quests.Data;
    using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
    using Assets.Model.Base.Gameplay.Skills;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.Model.Base.Gameplay.Troops;
    using Assets.Model.Base.Gameplay.Units;
    using UnityEngine;
    using Assets.Model.Base.Gameplay.Static.Data;
    using Assets.Model.Base.Gameplay.Users;
    using Assets.Model.Base.Gameplay.Users.Data;
    using Resources = Assets.Model.Base.Gameplay.Common.Resources;
    /// <summary>
    /// The constructor is protected, so instances are created only through derived types; all shown
    /// members only compute and return values.
    /// </summary>
    public class ShopWrapperReadOnly
    {
        /// <summary>
        /// Minutes subtracted from the remaining time in GetInstantObjectBoostPrice; a job with
        /// about this much time left or less costs 0 gold to finish.
        /// </summary>
        public const double FreeBoostMinutes = 5;

        [NotNull]
        protected ConstructionData ConstructionData;

        /// <summary>
        /// May be null; GetPrice then skips the artifact price bonus.
        /// </summary>
        [JetBrains.Annotations.CanBeNull]
        protected UserArtifactData ArtifactData;

        [NotNull]
        protected UserWrapper User;

        /// <summary>
        /// Keyed by the int of a troop type after ToRegular; GetResurrectionPrice indexes it
        /// directly, so a type with no entry throws KeyNotFoundException.
        /// </summary>
        [NotNull]
        protected Dictionary<int, double> ResurrectionPrices;

        #region Early incubator order

        /// <summary>
        /// Orders of these troop types are charged a fixed 22 gold per hour in both instant troop
        /// price methods, in place of StaticData's InstantTroopsOrderPricePerHour.
        /// </summary>
        private readonly TroopsTypeId[] _earlyIncubatorUnits =
        {
            TroopsTypeId.EarlyIncubatorUnit1,
            TroopsTypeId.EarlyIncubatorUnit1Gold,
            TroopsTypeId.EarlyIncubatorUnit2,
            TroopsTypeId.EarlyIncubatorUnit2Gold,
            TroopsTypeId.EarlyIncubatorUnit3,
            TroopsTypeId.EarlyIncubatorUnit3Gold,
            TroopsTypeId.EarlyIncubatorUnit4,
            TroopsTypeId.EarlyIncubatorUnit4Gold,
        };

        #endregion

        /// <summary>
        /// Keeps the wrapper for all later lookups, and takes the construction and artifact data
        /// from the raw user's game data through MustBeUpdatable.
        /// </summary>
        protected ShopWrapperReadOnly(User user, UserWrapper wrapper)
        {
            User = wrapper;
            ConstructionData = user.GameData.ConstructionData.MustBeUpdatable();
            ArtifactData = user.GameData.ArtifactData.MustBeUpdatable();
        }

        /// <summary>
        /// Returns a clone of the level's instant price, and only for buildings. It returns null
        /// for non-buildings, for a missing level, for a level with no instant price, and for a
        /// level with zero construction seconds.
        /// </summary>
        public Resources GetInstantPrice(SceneObjectType sot, int level)
        {
            if (!sot.IsBuilding)
            {
                return null;
            }

            SaleableTypeInfo si = sot.SaleableInfo;
            SaleableLevelInfo levelInfo = si.GetLevelInfo(level);
            if (levelInfo == null || levelInfo.InstantPrice == null)
            {
                return null;
            }

            long secs = levelInfo.ConstructionSeconds;
            return secs != 0 ? levelInfo.InstantPrice.Clone() : null;
        }

        /// <summary>
        /// Offers are checked first and only for buildings with withOffers set; a match
        /// short-circuits to a flat 5 gold and skips all later scaling. Otherwise the level price
        /// is cloned, types 108 and 109 may be scaled by a coefficient, and the artifact bonus is
        /// applied last.
        /// </summary>
        public Resources GetPrice(SceneObjectType sot, int level, bool withOffers = true)
        {
            if (sot.BuildingInfo != null)
            {
                if (withOffers)
                {
                    // Type 506 costs 5 gold while the construction data's BuildRobotWithDiscount
                    // flag is set.
                    if (sot.Id == 506 && ConstructionData.BuildRobotWithDiscount)
                    {
                        return Resources.FromGoldMoney(5);
                    }

                    // Type 122 costs 5 gold only while the sector has no building of that type, so
                    // only the first one gets the offer.
                    if (sot.Id == 122 && !User.Sector.HasAnyBuilding(sot.Id))
                    {
                        return Resources.FromGoldMoney(5);
                    }
                }
            }

            // A level with no info gives null, so callers must handle a missing price.
            SaleableLevelInfo levelInfo = sot.SaleableInfo.GetLevelInfo(level);
            if (levelInfo == null)
            {
                return null;
            }

            Resources price = levelInfo.Price.Clone();
            if (sot.Id == 108 || sot.Id == 109)
            {
                List<SceneObject> buildings = User.Sector.GetBuildingsByType(sot.Id).ToList();
                // The coefficient applies once the user has two or more of the type, or has
                // exactly one that is already at its max level.
                if (buildings.Count > 1 || (buildings.Count == 1 && buildings[0].Level == buildings[0].MaxLevel))
                {
                    price.Scale(StaticData.Current.BankAndWarehousePriceAndTimeCoef);
                }
            }

            // artifacts prices
            if (ArtifactData != null)
            {
                // The bonus is looked up for this single type id, and only a PriceBonus value
                // changes the price.
                Dictionary<int, ArtifactTypeInfo> effects = ArtifactData.GetBonusesByAffectedTypes((new[] { sot.Id }));
                ArtifactTypeInfo effect;
                if (effects.TryGetValue(sot.Id, out effect) && effect.PriceBonus.HasValue)
                {
                    // The factor is 1 minus PriceBonus/100. It is multiplied into Money, Uranium,
                    // Titanite and Biochips only, and any other field of the price stays unscaled.
                    double priceBonus = 1 - effect.PriceBonus.Value / 100;
                    price.Money *= priceBonus;
                    price.Uranium *= priceBonus;
                    price.Titanite *= priceBonus;
                    price.Biochips *= priceBonus;
                }
            }


            
            return price;
        }

        /// <summary>
        /// Returns 0 rather than null when the level has no info.
        /// </summary>
        public int GetConstructionBlockPrice(SceneObjectType sot, int level)
        {
            SaleableLevelInfo levelInfo = sot.SaleableInfo.GetLevelInfo(level);
            if (levelInfo == null)
                return 0;

            return levelInfo.ConstructionBlockPrice;
        }

        /// <summary>
        /// Sums required counts of black-market pack items per pack type id, so two entries for
        /// pack 3 with counts 2 and 1 give {3: 3}. It returns null, not an empty dictionary, when
        /// the level requires no pack items.
        /// </summary>
        public Dictionary<int, int> GetBlackMarketPacksPrice(SceneObjectType type, int level)
        {
            Dictionary<int, int> result = null;

            RequiredObject[] required = type.SaleableInfo.GetLevelInfo(level).RequiredObjects;
            if (required != null)
            {
                foreach (RequiredObject requiredObject in required)
                {
                    // Null entries and requirements of any other type are skipped.
                    if (requiredObject == null || requiredObject.RequiredType != RequiredType.BlackMarketPackItem)
                    {
                        continue;
                    }

                    if (result == null)
                    {
                        result = new Dictionary<int, int>();
                    }

                    if (result.ContainsKey(requiredObject.TypeId))
                    {
                        result[requiredObject.TypeId] += requiredObject.Count;
                    }
                    else
                    {
                        result.Add(requiredObject.TypeId, requiredObject.Count);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Price for the experience still needed: the amount is capped at
        /// SaleableExperienceMaxCount, multiplied by the crystal price, raised to the minimum
        /// price, then rounded up to a multiple of 10. Example: 0.5 per point and 123 points give
        /// 61.5, and Math.Ceiling(6.15) * 10 = 70.
        /// </summary>
        public Resources GetExperiencePrice()
        {
            BlackMarketSettings bms = AppModel.Settings.Features.BlackMarket;
            long exp = User.Experience.GetNeededExperience();
            bool isOverflow = exp > bms.SaleableExperienceMaxCount;
            if (isOverflow)
            {
                exp = bms.SaleableExperienceMaxCount;
            }

            double price = bms.SaleableExperienceCrystalPrice * exp;
            if (price < bms.SaleableExperienceMinPrice)
            {
                price = bms.SaleableExperienceMinPrice;
            }

            double normalizedPrice = Math.Ceiling(price / 10) * 10;
            return Resources.FromGoldMoney(normalizedPrice);
        }

        /// <summary>
        /// Dispatches on the boost type, and objectId means something different in each case: a
        /// building id, a technology index, an order id, a troops group id, a quest id, a skill
        /// index or an inventory item id. A null id or an unhandled boost type gives null.
        /// </summary>
        public Resources GetInstantObjectPrice(BoostTypeId boostTypeId, long? objectId)
        {
            if (objectId == null)
            {
                return null;
            }

            switch (boostTypeId)
            {
                case BoostTypeId.InstantBuilding:
                    return GetInstantObjectBoostPrice(User.Sector.GetBuilding(objectId.Value));

                case BoostTypeId.InstantTechnology:
                    return GetInstantObjectBoostPrice(User.Technologies[(int)objectId.Value]);

                case BoostTypeId.InstantTroopsOrder:
                    return GetInstantTroopsOrderPrice(User.Troops.Factory.GetOrder(objectId.Value));

                case BoostTypeId.InstantTroopsQueue:
                    return GetInstantTroopsQueuePrice(User.Troops.Factory.GetOrders((TroopsGroupId)objectId.Value));

                case BoostTypeId.DailyQuest:
                    return GetInstantDailyQuestPrice(User.Quests.GetStateById((int)objectId.Value));

                case BoostTypeId.InstantSkill:
                    return GetInstantSkillBoostPrice(User.Skills[(int)objectId.Value]);

                case BoostTypeId.InstantInventoryItem:
                    return GetInstantObjectBoostPrice(User.Inventory.GetInventoryItem(objectId.Value));
            }

            return null;
        }

        /// <summary>
        /// Throws ArgumentException when the quest has no deadline; otherwise the hours left until
        /// the deadline are priced through CalcSquare.
        /// </summary>
        public Resources GetInstantDailyQuestPrice(QuestState state)
        {
            if (!state.TimeDeadline.HasValue)
            {
                throw new ArgumentException("can't calculate price without deadline time");
            }

            TimeSpan timeSpan = state.TimeDeadline.Value - User.Normalization.Time;
            return Resources.FromGoldMoney(CalcSquare(timeSpan.TotalHours));
        }

        /// <summary>
        /// Remaining minutes of one order. A started order finishes at its start time plus per-unit
        /// minutes times PendingCount, measured against server time. An unstarted order needs
        /// per-unit minutes times TotalCount. Example: 30 minutes per unit, 4 units, not started:
        /// 120 minutes, or 2 hours at 22 gold per hour is 44 gold. That result is then raised to
        /// InstantTroopsOrderMinPrice if it falls below it and rounded.
        /// </summary>
        public Resources GetInstantTroopsOrderPrice(TroopsOrder order)
        {
            if (order == null)
            {
                return null;
            }

            TimeSpan constrTime = TimeSpan.FromTicks(ConstructionData.GetConstructionTicks(order));
            double yetConstrTimeMinutes = constrTime.TotalMinutes;
            double liveTimeMinutes = 0;
            if (order.ConstructionInfo.ConstructionStartTime.HasValue)
            {
                // This uses AppModel.ServerTime, while the building and quest prices use
                // User.Normalization.Time.
                liveTimeMinutes = (order.ConstructionInfo.ConstructionStartTime.Value.AddMinutes(yetConstrTimeMinutes * order.PendingCount) - AppModel.ServerTime.UtcNow).TotalMinutes;
            }
            else
            {
                liveTimeMinutes = yetConstrTimeMinutes * order.TotalCount;
            }

            int howMuchPricePerHour = _earlyIncubatorUnits.Contains((TroopsTypeId)order.TypeId)
                                          ? 22
                                          : StaticData.Current.InstantTroopsOrderPricePerHour;

            double price = (liveTimeMinutes / 60.0) * howMuchPricePerHour;
            int minAmount = StaticData.Current.InstantTroopsOrderMinPrice;
            if (price < minAmount)
            {
                price = minAmount;
            }

            return Resources.FromGoldMoney(price).Round();
        }

        /// <summary>
        /// Each order's remaining time is computed as in GetInstantTroopsOrderPrice and the gold is
        /// summed. The minimum price is applied once to the total, not per order, so two cheap
        /// orders together pay the minimum only once. Null or empty input gives null.
        /// </summary>
        public Resources GetInstantTroopsQueuePrice(TroopsOrder[] orders)
        {
            if (orders == null || orders.Length == 0)
            {
                return null;
            }

            var count = orders.Length;
            var price = new Resources();

            foreach (TroopsOrder order in orders.Take(count))
            {
                TimeSpan constrTime = TimeSpan.FromTicks(ConstructionData.GetConstructionTicks(order));
                double yetConstrTimeMinutes = constrTime.TotalMinutes;
                double liveTimeMinutes = 0;
                if (order.ConstructionInfo.ConstructionStartTime.HasValue)
                {
                    liveTimeMinutes = (order.ConstructionInfo.ConstructionStartTime.Value.AddMinutes(yetConstrTimeMinutes * order.PendingCount) - AppModel.ServerTime.UtcNow).TotalMinutes;
                }
                else
                {
                    liveTimeMinutes = yetConstrTimeMinutes * order.TotalCount;
                }

                int howMuchPricePerHour = _earlyIncubatorUnits.Contains((TroopsTypeId)order.TypeId)
                                              ? 22
                                              : StaticData.Current.InstantTroopsOrderPricePerHour;

                price.Add(Resources.FromGoldMoney(liveTimeMinutes * howMuchPricePerHour / 60.0));
            }

            int minAmount = StaticData.Current.InstantTroopsOrderMinPrice;
            if (price.GoldMoney < minAmount)
            {
                price.GoldMoney = minAmount;
            }

            return price.Round();
        }

        /// <summary>
        /// Remaining time comes from the finish time when the object has one. Otherwise it is the
        /// full construction time of the object's next level, and a missing next level gives null.
        /// </summary>
        public Resources GetInstantObjectBoostPrice(SceneObject sceneObject)
        {
            if (sceneObject == null)
            {
                return null;
            }

            TimeSpan constructionTime;
            if (sceneObject.ConstructionInfo != null && sceneObject.ConstructionInfo.ConstructionFinishTime != null)
            {
                constructionTime = sceneObject.ConstructionInfo.ConstructionFinishTime.Value - User.Normalization.Time;
            }
            else
            {
                SaleableLevelInfo levelInfo = sceneObject.Type.SaleableInfo.GetLevelInfo(sceneObject.NextLevel);
                if (levelInfo == null)
                {
                    return null;
                }

                constructionTime = TimeSpan.FromSeconds(levelInfo.ConstructionSeconds);
            }

            // The 0.01-minute tolerance treats anything up to about 5.01 minutes as free and
            // returns 0 gold.
            if (constructionTime.TotalMinutes - FreeBoostMinutes < 0.01)
            {
                return Resources.FromGoldMoney(0);
            }

            // Only time beyond the free minutes is charged, so 65 minutes left is priced as 1
            // hour.
            double totalHours = (constructionTime - TimeSpan.FromMinutes(FreeBoostMinutes)).TotalHours;

            SaleableLevelInfo info = sceneObject.Type.SaleableInfo.GetLevelInfo(sceneObject.NextLevel);
            // Additional levels lift both the NormalizePrice upper bound and the BoostMaxLimit
            // cap; for other levels a non-positive BoostMaxLimit means no cap.
            bool isAdditionalLevel = info != null && info.IsAdditionalLevel;
            double gold = CalcSquare(totalHours, isAdditionalLevel);
            int maxLimit = StaticData.Current.BoostMaxLimit;
            if (!isAdditionalLevel && maxLimit > 0)
            {
                gold = Math.Min(gold, maxLimit);
            }

            return Resources.FromGoldMoney(gold);
        }

        /// <summary>
        /// Hours until the unit arrives back are rounded up before scaling the per-hour price, so
        /// 1.2 hours is charged as 2.
        /// </summary>
        public Resources GetInstantUnitReturnPrice(Unit unit)
        {
            var arrivalTime = unit.StateMovingBack.ArrivalTime;
            TimeSpan constructionTime = arrivalTime - User.Normalization.Time;
            return Resources.Scale(StaticData.Current.InstantUnitReturnPricePerHour, Math.Ceiling(constructionTime.TotalHours));
        }

        /// <summary>
        /// A skill with no finish time logs a warning and returns an empty Resources, not null.
        /// There are no free minutes here, and the cap applies only when BoostMaxLimit is positive.
        /// </summary>
        private Resources GetInstantSkillBoostPrice(Skill skill)
        {
            if (!skill.ConstructionInfo.ConstructionFinishTime.HasValue)
            {
                Debug.LogWarning("Cant get boost price: skill.ConstructionInfo.ConstructionFinishTime is null");
                return new Resources();
            }

            TimeSpan constructionTime = skill.ConstructionInfo.ConstructionFinishTime.Value - User.Normalization.Time;
            double totalHours = constructionTime.TotalHours;
            int maxLimit = StaticData.Current.BoostMaxLimit;
            double gold = CalcSquare(totalHours);
            if (maxLimit > 0)
            {
                gold = Math.Min(gold, maxLimit);
            }

            return Resources.FromGoldMoney(gold);
        }

        /// <summary>
        /// The hourly rate for this duration times the duration, then normalized; upperBoundOff
        /// removes only the maximum, not the minimum.
        /// </summary>
        public double CalcSquare(double timeInHours, bool upperBoundOff = false)
        {
            return NormalizePrice(CalcPricePerHourSquare(timeInHours) * timeInHours, upperBoundOff);
        }

        /// <summary>
        /// Piecewise interpolation over InstantObjectHours (x) and InstantObjectPricePerHour (y),
        /// which must be ascending in x with y no longer than x. Times at or below the first point
        /// return the first rate, and times at or above the last return the last rate. Otherwise
        /// the first x[i] at or above the time picks the segment. The last segment is linear and
        /// earlier ones use a parabola through three points. Example: x {1,2,4}, y {10,8,6}, 3
        /// hours: i=2 is the last point, so the line from (2,8) to (4,6) gives 7.
        /// </summary>
        public double CalcPricePerHourSquare(double timeInHours)
        {
            double[] x = StaticData.Current.InstantObjectHours;
            double[] y = StaticData.Current.InstantObjectPricePerHour;

            double x0 = x[0];
            double startY = y[0];
            double xMax = x[x.Length - 1];
            double maxY = y[y.Length - 1];
            if (timeInHours <= x0)
            {
                return startY;
            }

            if (timeInHours >= xMax)
            {
                return maxY;
            }

            for (int i = 1; i < y.Length; ++i)
            {
                if (timeInHours <= x[i])
                {
                    if (i == y.Length - 1)
                    {
                        return CalcYByTwoPoints(x[i - 1], y[i - 1], x[i], y[i], timeInHours);
                    }

                    return CalcYByThreePoints(x[i - 1], y[i - 1], x[i], y[i], x[i + 1], y[i + 1], timeInHours);
                } // if (timeInHours <= x[i])
            } // for (int i = 1; i < y.Length; ++i)

            throw new Exception();
        }

        /// <summary>
        /// Straight line through (x1,y1) and (x2,y2) evaluated at x; x1 and x2 must differ.
        /// </summary>
        private double CalcYByTwoPoints(double x1, double y1, double x2, double y2, double x)
        {
            return ((x - x1) * (y2 - y1) / (x2 - x1)) + y1;
        }

        /// <summary>
        /// Solves for y = a·x² + b·x + c through the three points. Subtracting the first point's
        /// equation from the other two removes c; the two differences then give a, b follows from
        /// the first difference, and c follows from the first point. Distinct x values are
        /// required, because equal ones make d or x2 − x1 zero.
        /// </summary>
        private double CalcYByThreePoints(double x1, double y1, double x2, double y2, double x3, double y3, double x)
        {
            double a = ((y3 - y1) * (x2 - x1)) - ((y2 - y1) * (x3 - x1));
            double d = ((x3 * x3 - x1 * x1) * (x2 - x1)) - ((x2 * x2 - x1 * x1) * (x3 - x1));
            double aRes = a / d;
            double b = ((y2 - y1) - (aRes * (x2 * x2 - x1 * x1))) / (x2 - x1);
            double c = y1 - (aRes * x1 * x1) - (b * x1);

            return (aRes * x * x) + (b * x) + c;
        }

        /// <summary>
        /// Prices below InstantObjectMinPrice return the minimum and prices above the maximum
        /// return the maximum, both unrounded. Prices in range are rounded up to a multiple of 5,
        /// for example 42.1 becomes 45.
        /// </summary>
        public double NormalizePrice(double price, bool upperBoundOff = false)
        {
            var maxPrice = upperBoundOff ? double.MaxValue : StaticData.Current.InstantObjectMaxPrice;
            var minPrice = StaticData.Current.InstantObjectMinPrice;
            if (price < minPrice)
            {
                return minPrice;
            }

            if (price > maxPrice)
            {
                return maxPrice;
            }

            double result = Math.Ceiling(price / 5);
            result *= 5;
            return result;
        }

        /// <summary>
        /// Looks up the regular form of the troop type, so each variant mapped by ToRegular shares
        /// one price.
        /// </summary>
        public Resources GetResurrectionPrice(TroopsTypeId typeId)
        {
            return Resources.FromGoldMoney(ResurrectionPrices[(int)typeId.ToRegular()]);
        }

        /// <summary>
        /// Sums price times count over each troop type, then subtracts the static resurrection
        /// discount as a percentage and rounds. Example: 3 units at 10 gold with a 20 discount: 30
        /// becomes 24.
        /// </summary>
        public Resources GetResurrectionPrice(Troops troops)
        {
            Resources result = new Resources();
            foreach (var kvp in troops.CountByType)
            {
                result.GoldMoney += GetResurrectionPrice((TroopsTypeId)kvp.Key).GoldMoney * kvp.Value;
            }

            double discount = User.GlobalEvents.StaticDiscounts.Resurrection;
            if (discount > 0)
            {
                result.GoldMoney -= (result.GoldMoney * discount) / 100.0;
            }

            result.Round();
            return result;
        }

        /// <summary>
        /// Troops use the black-market troop entry scaled by (100 − discount)/100, so a 15 discount
        /// gives 0.85 of the price. Single throws unless exactly one entry matches the id. Types
        /// that are neither troops nor drawings give null.
        /// </summary>
        public Resources GetBlackMarketPrice(int typeId)
        {
            SceneObjectType objectType = StaticData.GetObjectType(typeId);
            if (objectType == null)
            {
                return null;
            }

            Resources resources = null;
            if (objectType.TroopsInfo != null)
            {
                StaticBlackMarketData data = StaticData.Current.BlackMarketData;
                BlackMarketTroopsType type = data.TroopTypes.Single(t => (int)t.TroopsTypeId == typeId);
                resources = Resources.Scale(type.Price, (100.0 - User.GlobalEvents.StaticDiscounts.BlackMarket) / 100.0);
            }

            if (objectType.DrawingInfo != null)
            {
                // A drawing with a per-part price returns a clone of it directly: unrounded, and
                // replacing any troop price computed above.
                if (objectType.DrawingInfo.PricePerPart != null)
                {
                    return objectType.DrawingInfo.PricePerPart.Clone();
                }

                int price;
                // When the id has no technology price, TryGetValue leaves price at 0, so the
                // result is 0 gold rather than null.
                StaticData.Current.BlackMarketData.PriceByTechnologyId.TryGetValue(typeId, out price);
                resources = Resources.FromGoldMoney(price);
            }

            return resources == null ? null : resources.Round();
        }

        /// <summary>
        /// The black market's static data, the goods on sale.
        /// </summary>
        public StaticBlackMarketData Shop
        {
            get { return StaticData.Current.BlackMarketData; }
        }

        /// <summary>
        /// The user's own black market items; empty, never null.
        /// </summary>
        public IEnumerable<UserBlackMarketItem> GetBlackMarket()
        {
            return User.BlackMarket.Items;
        }

        public Resources GetBlackMarketItemPrice(int typeId)
        {
            return GetBlackMarketItemPrice(StaticData.Current.BlackMarketData.GetType(typeId));
        }

        /// <summary>
        /// Null for a null item or one without an original price. The booster discount applies only
        /// to items that carry BoostData, for example 200 with a 25 discount becomes 150 before
        /// rounding.
        /// </summary>
        public Resources GetBlackMarketItemPrice(BlackMarketItem type)
        {
            if (type == null)
            {
                return null;
            }

            if (type.OriginalPrice == null)
            {
                return null;
            }

            Resources clone = type.OriginalPrice.Clone();
            if (type.BoostData != null)
            {
                clone.Scale((100 - User.GlobalEvents.StaticDiscounts.Boosters) / 100.0);
            }

            return clone.Round();
        }

        /// <summary>
        /// Finds the first drawing type among the requirements. Buildings read the level of the
        /// user's highest building of that type, and everything else reads level 0. Level-specific
        /// requirements override the type-wide list, and a type without SaleableInfo or without
        /// requirements gives null.
        /// </summary>
        public SceneObjectType GetRequiredDrawingType(SceneObjectType sot)
        {
            SaleableTypeInfo objInfo = sot.SaleableInfo;
            if (objInfo == null)
            {
                return null;
            }

            var level = 0;
            if (sot.IsBuilding)
            {
                level = User.Sector.GetBuildingWithMaxLevel(sot.Id).Level;
            }

            RequiredObject[] requiredObjects = objInfo.LevelInfos[level].RequiredObjects ?? objInfo.RequiredObjects;
            if (requiredObjects == null)
            {
                return null;
            }

            foreach (RequiredObject requiredObject in requiredObjects)
            {
                SceneObjectType type = StaticData.GetObjectType(requiredObject.TypeId);
                if (type.DrawingInfo != null)
                {
                    return type;
                }
            }

            return null;
        }

        /// <summary>
        /// A scene-object requirement counts as met by an active building with the level and count,
        /// an active technology at the level, or a completed drawing. Achievements and pack items
        /// check their own stores, and any other requirement type is treated as met.
        /// </summary>
        public bool HasRequiredObject(RequiredObject ro)
        {
            int count = ro.Count;
            switch (ro.RequiredType)
            {
                case RequiredType.SceneObject:
                    return User.Sector.HasActiveBuilding(ro.TypeId, ro.Level, count) || User.Technologies.HasActiveTechnology(ro.TypeId, ro.Level)
                           || User.Drawings.HasCompleteDrawing(ro.TypeId);

                case RequiredType.Achievement:
                    return User.Quests.HasCompletedAchievement(ro.TypeId);

                case RequiredType.BlackMarketPackItem:
                    return User.BlackMarket.HasPackItems((BlackMarketPackType)ro.TypeId, ro.Count);
            }

            return true;
        }

        /// <summary>
        /// Returns the seconds since a building or technology job started, but only during its
        /// first 60 seconds. After that, or when nothing is in progress, it returns null.
        /// </summary>
        /// <summary>
        /// GetCancelTimeLeftSeconds as a time span; null when the object cannot be cancelled.
        /// </summary>
        public System.TimeSpan? GetCancelTimeLeft(SceneObject obj)
        {
            // A null from GetCancelTimeLeftSeconds stays null; otherwise the seconds become a
            // TimeSpan.
            var seconds = GetCancelTimeLeftSeconds(obj);
            return seconds.HasValue ? System.TimeSpan.FromSeconds(seconds.Value) : (System.TimeSpan?)null;
        }

        /// <summary>
        /// Seconds elapsed since an in-progress building or technology started, returned only below
        /// 60. For example, a job started 42 seconds ago gives 42 and one started 75 seconds ago
        /// gives null. Null objects, other object kinds and idle objects give null. An in-progress
        /// object without a start time throws ArgumentNullException.
        /// </summary>
        public int? GetCancelTimeLeftSeconds(SceneObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            if ((obj.BuildingInfo == null && obj.TechnologyInfo == null) || !obj.InProgress)
            {
                return null;
            }

            if (obj.ConstructionInfo.ConstructionStartTime == null)
            {
                throw new ArgumentNullException("obj", "obj.ConstructionInfo.ConstructionStartTime == null");
            }

            int passedTime = (int)(AppModel.ServerTime.UtcNow - obj.ConstructionInfo.ConstructionStartTime.Value).TotalSeconds;
            return passedTime < 60 ? passedTime : (int?)null;
        }
    }
}

/*
 * Turns reward definitions from quests, user prizes, raid story bonuses, alliance achievements and
 * black market items into a sequence of Trophies.Parameters records. Each public entry point first
 * maps its source into the private CustomBonuses shape, so one generator can expand experience,
 * troops, points, black market items, inventory chests, resources and workers in a fixed order.
 * That sequence is then sorted by GetTrophyWeight, which reads the static weight tables below. The
 * per-item Weight values come instead from an optional QuestBonusesWeights table. All generators
 * are lazy iterators, so user state such as the worker count and the gem slot keys is read only
 * when the result is enumerated.
 */
using System;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.AI.Attack;
using Assets.Model.Base.Gameplay.AI.Attack.Base;
using Assets.Model.Base.Gameplay.Chat.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Gems;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static.Technologies;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
    using Assets.Model.Base.Common.Localization;
    using Assets.Model.Base.Gameplay.Static;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Stateless static class. Besides the quest entry points it exposes extension methods on
    /// Troops, Resources and BlackMarketItem, so callers can expand a single source directly.
    /// </summary>
    public static class TrophiesHelper
    {
        /// <summary>
        /// Fallback sort key for any id missing from a weight table. It is far above the largest
        /// listed weight (3000), so unlisted trophies always sort after every listed one.
        /// </summary>
        private const int DefaultTrophyWeight = 1000000;
        /// <summary>
        /// Logger named after the declaring type, found through reflection. It is used only to
        /// report ids that have no entry in a QuestBonusesWeights table.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Sort keys for non-resource trophies, indexed by the integer value of Trophies.Types. A
        /// lower weight sorts earlier. Any type not listed here gets DefaultTrophyWeight, and
        /// OrderBy keeps generation order among equal weights.
        /// </summary>
        private static readonly Dictionary<int, int> TrophiesWeight = new Dictionary<int, int>
                                                                          {
                                                                              { 7, 50 }, // MoneyResource
                                                                              { 22, 100 }, // GoldMoneyResource
                                                                              { 27, 200 }, // BlackCrystalResource
                                                                              { 2, 300  }, //  UraniumResource
                                                                              { 24, 400 }, // BiochipResource
                                                                              { 25, 500 }, // ConstructionResource
                                                                              { 26, 600 }, // ConstructionItemResource
                                                                              { 5, 700 }, // TitanichResource
                                                                              { 23, 800 }, // InventoryKey
                                                                              { 18, 900 }, // GemChest
                                                                              { 19, 1000 }, // SectorTeleport
                                                                              { 20, 1100 }, // GemRemoval
                                                                              { 11, 1200 }, // SkillResetLong
                                                                              { 12, 1300 }, // SkillResetMedium
                                                                              { 13, 1400 }, // SkillResetShort
                                                                              { 16, 1500 }, // TemporalWorker
                                                                              { 4, 1600 },  // Experience
                                                                              { 1, 1900 },  // TroopsSoldier
                                                                              { 6, 2000 },  // ConstructionBlocks
                                                                              { 28, 3000 }, // InventoryChest
                                                                          };

        /// <summary>
        /// Sort keys for resource trophies whose Count is zero or less, indexed by the integer
        /// value of ResourceTypeId. GetTrophyWeight picks this table or ResourcePacksWeight
        /// depending on Count.
        /// </summary>
        private static readonly Dictionary<int, int> ResourceWeight = new Dictionary<int, int>
                                                                           {
                                                                               { 3, 10 }, // money
                                                                               { 6, 20 }, // goldmoney
                                                                               { 11, 25 }, // construction items
                                                                               { 1, 1800 }, // uranium
                                                                               { 2, 1801 }, // titanium
                                                                               { 0, 1802 }, // biochips
                                                                               { 4, 1803 }, // Titanite
                                                                               { 5, 1804 }, // Money
                                                                           };

        /// <summary>
        /// Same keys as ResourceWeight, used when a resource trophy has a positive Count. The five
        /// higher entries are exactly 100 above their ResourceWeight counterparts, so key 1 weighs
        /// 1800 as a plain amount but 1900 as a pack. The first three entries are the same in both
        /// tables.
        /// </summary>
        private static readonly Dictionary<int, int> ResourcePacksWeight = new Dictionary<int, int>
                                                                               {
                                                                                   { 3, 10 }, // money
                                                                                   { 6, 20 }, // goldmoney
                                                                                   { 11, 25 }, // construction items
                                                                                   { 1, 1900 }, // uranium
                                                                                   { 2, 1901 }, // titanium
                                                                                   { 0, 1902 }, // biochips
                                                                                   { 4, 1903 }, // Titanite
                                                                                   { 5, 1904 }, // Money
                                                                               };

        /// <summary>
        /// Sort keys for resource boosts, indexed by ResourceBoostIndex. Keys 0 to 2 match what
        /// GetResourceBoostIconIndex returns. Any other index, such as the 3 or 4 given to
        /// multi-resource boosts, falls back to DefaultTrophyWeight.
        /// </summary>
        private static readonly Dictionary<int, int> ResourceBoostsWeight = new Dictionary<int, int>
                                                                                {
                                                                                    { 0, 1700 }, // uranium
                                                                                    { 1, 1701 }, // titanite
                                                                                    { 2, 1702 }, // money
                                                                                };

        #region Moving resources logic

        /// <summary>
        /// A UserPrize carries no workers, weight table or inventory items, so those fields keep
        /// their defaults. As a result, every generated Weight is 0 and no worker entry is
        /// produced.
        /// </summary>
        private static CustomBonuses Convert(UserPrize uPrize)
        {
            return new CustomBonuses
                       {
                           Resources             = uPrize.Resources
                         , Troops                = uPrize.Troops
                         , Experience            = uPrize.Experience
                         , SkillPoints           = uPrize.SkillPoints
                         , BlackMarketItems      = uPrize.BlackMarketItems
                         , VipPoints             = uPrize.VipPoints
                         , ConstructionBlocks    = uPrize.ConstructionBlocks
                       };
        }

        /// <summary>
        /// The fullest mapping: it is the only one that carries the QuestBonusesWeights table and
        /// the quest inventory items. It is also reused for each option inside a selectable bonus
        /// group.
        /// </summary>
        private static CustomBonuses Convert(QuestBonuses qBonuses)
        {
            return new CustomBonuses
                       {
                           Resources             = qBonuses.Resources
                         , Troops                = qBonuses.Troops
                         , Experience            = qBonuses.Experience
                         , SkillPoints           = qBonuses.SkillPoints
                         , VipPoints             = qBonuses.VipPoints
                         , BlackMarketItems      = qBonuses.BlackMarketItems
                         , ConstructionWorkers   = qBonuses.ConstructionWorkers
                         , Weights               = qBonuses.Weights
                         , InventoryItem         = qBonuses.InventoryItems
                         , ConstructionBlocks    = qBonuses.ConstructionBlocks
                       };
        }

        /// <summary>
        /// Builds the fixed quest rewards from the quest's static Bonuses, looked up by id in
        /// user.Quests. It then attaches the player's selectable reward groups from the quest
        /// state. When the quest has no Bonuses, the fixed part is an empty
        /// SelectableCustomBonuses, so only the selectable groups produce entries.
        /// </summary>
        private static SelectableCustomBonuses Convert(UserReadContext user, QuestState questState)
        {
            var questId      = questState.QuestId;
            var quest        = user.Quests[questId];
            var questBonuses = quest.Bonuses;
            var selectable   = questBonuses == null ? new SelectableCustomBonuses() : new SelectableCustomBonuses(Convert(questBonuses));

            // Without selectable bonuses, the SelectableBonuses list stays null, and the
            // selectable generator then skips the group phase entirely.
            if (questState.SelectableBonuses != null)
            {
                var selectableBonuses = questState.SelectableBonuses;

                selectable.SelectableBonuses = selectableBonuses
                    .Select(qs => new SelectableBonus
                                      {
                                          Bonuses = qs.Bonuses
                                                    .Select(b =>
                                                                {
                                                                    // Each option is converted like an ordinary quest
                                                                    // bonus. The option's BonusesId is kept in Id so
                                                                    // that the generator can stamp it onto the entry it
                                                                    // produces as SelectableId.
                                                                    var sBonus = Convert(b);
                                                                    sBonus.Id  = b.BonusesId;
                                                                    return sBonus;
                                                                }).ToList()
                                      }).ToList();
            }

            return selectable;
        }

        /// <summary>
        /// Raid story bonuses map only resources, troops and skill points. The other fields keep
        /// their defaults and produce nothing.
        /// </summary>
        private static CustomBonuses Convert(RaidLocationStoryBonus rBonuses)
        {
            return new CustomBonuses
                       {
                           Resources       = rBonuses.Resources
                         , Troops          = rBonuses.Troops
                         , SkillPoints     = rBonuses.SkillPoints
                       };
        }

        /// <summary>
        /// Alliance achievement bonuses map only troops and skill points. Resources stays null, so
        /// the resource step of the generator is skipped.
        /// </summary>
        private static CustomBonuses Convert(AlianceAchievementBonusInfo aBonuses)
        {
            return new CustomBonuses
                       {
                           Troops          = aBonuses.BonusUserTroops
                         , SkillPoints     = aBonuses.BonusUserSkillPoints
                       };
        }

        #endregion

        /// <summary>
        /// Returns the table entry for the resource's integer value, or DefaultTrophyWeight when
        /// the table has none. Callers pass ResourceWeight or ResourcePacksWeight.
        /// </summary>
        public static int GetResourceWeight(Dictionary<int, int> weightList, ResourceTypeId type)
        {
            var key = (int)type;

            return weightList.ContainsKey(key) ? weightList[key] : DefaultTrophyWeight;
        }

        /// <summary>
        /// Looks up a boost index in ResourceBoostsWeight. An index such as 3 returns 1000000, so
        /// combined boosts sort after single-resource ones.
        /// </summary>
        public static int GetResourceBoostWeight(int typeId)
        {
            return ResourceBoostsWeight.ContainsKey(typeId) ? ResourceBoostsWeight[typeId] : DefaultTrophyWeight;
        }

        /// <summary>
        /// Sort key used by both ordered generators. Resource trophies use one of the two resource
        /// tables, chosen by Count. Resource boosts use their boost index. An entry with a
        /// Selectable collection takes the weight of its first element through recursion. Every
        /// other entry uses TrophiesWeight for its type. The Weight field stored on the record is
        /// not consulted here.
        /// </summary>
        public static int GetTrophyWeight(Trophies.Parameters data)
        {
            if (data.Trophy == Trophies.Types.Resource)
            {
                // The choice is based on Count. A quest amount (Count 0) with resource key 5 gets
                // 1804, while a black market pack of the same resource with Count 2 gets 1904.
                return data.Count <= 0 ? GetResourceWeight(ResourceWeight, data.Resource) : GetResourceWeight(ResourcePacksWeight, data.Resource);
            }

            if (data.Trophy == Trophies.Types.ResourceBoost)
            {
                return GetResourceBoostWeight(data.ResourceBoostIndex);
            }

            // An empty Selectable collection does not return early. It falls through to the type
            // lookup below, just like a null one.
            if (data.Selectable != null)
            {
                var firstBonus = data.Selectable.FirstOrDefault();

                if (firstBonus != null)
                {
                    return GetTrophyWeight(firstBonus);
                }
            }

            // Last resort: the trophy type itself is the key. For example, a type whose value is
            // 28 weighs 3000, and a type missing from the table weighs 1000000.
            var key = (int)data.Trophy;
            return TrophiesWeight.ContainsKey(key) ? TrophiesWeight[key] : DefaultTrophyWeight;
        }

        /// <summary>
        /// Maps single-resource boosts to icon indexes 0, 1 and 2, which are also the keys of
        /// ResourceBoostsWeight. Any other resource throws, and because callers are lazy iterators,
        /// the exception surfaces while the sequence is being enumerated.
        /// </summary>
        public static int GetResourceBoostIconIndex(ResourceTypeId resource)
        {
            switch (resource)
            {
                case ResourceTypeId.Uranium:
                    return 0;
                case ResourceTypeId.Titanite:
                    return 1;
                case ResourceTypeId.Money:
                    return 2;
                default:
                    throw new Exception("Unknown resource boost icon index.");
            }
        }

        /// <summary>
        /// Chooses an icon from a time fraction. Values in (0, 0.5] give 1, and values in (0.5,
        /// 0.75] give 0. For example, 0.5 gives 1, 0.6 gives 0, and 0.8 or any value of 0 or less
        /// throws ArgumentException.
        /// </summary>
        public static int GetTroopsBoosIconIndex(double time)
        {
            if (time <= 0)
            {
                throw new ArgumentException("Wrong time boost type");
            }
            if (time <= 0.5)
            {
                return 1;
            }
            if (time <= 0.75)
            {
                return 0;
            }
            throw new ArgumentException("Wrong time boost type");
        }

        /// <summary>
        /// Reads a weight by id. When the id is missing, it logs an error and returns 0 (the
        /// default that TryGetValue leaves in val), so a missing entry never stops generation.
        /// </summary>
        public static long SafeGetWeight(Dictionary<int, long> weight, int id)
        {
            long val;
            if (!weight.TryGetValue(id, out val))
            {
                Log.ErrorFormat("Item {0} has no weight!", id);
            }
            return val;
        }

        /// <summary>
        /// Like the other public overloads, it returns null rather than an empty sequence when the
        /// source is null, so callers must check for null before enumerating.
        /// </summary>
        public static IEnumerable<Trophies.Parameters> GetTrophyItemContexts(UserReadContext user, UserPrize bonuses, MakerParams parameters = default(MakerParams))
        {
            if (bonuses == null)
            {
                return null;
            }
            return GetOrderedTrophyItemContexts(user, Convert(bonuses), parameters);
        }

        /// <summary>
        /// Quest bonuses keep their weight table, so the Weight values on the resulting entries
        /// come from it, while the order itself comes from GetTrophyWeight.
        /// </summary>
        public static IEnumerable<Trophies.Parameters> GetTrophyItemContexts(UserReadContext user, QuestBonuses bonuses, MakerParams parameters = default(MakerParams))
        {
            if (bonuses == null)
                return null;

            return GetOrderedTrophyItemContexts(user, Convert(bonuses), parameters);
        }

        /// <summary>
        /// Goes through the selectable path, so each selectable reward group adds at most one entry
        /// after the fixed rewards, and all of them are sorted together.
        /// </summary>
        public static IEnumerable<Trophies.Parameters> GetTrophyItemContexts(UserReadContext user, QuestState questState, MakerParams parameters = default(MakerParams))
        {
            if (questState == null)
                return null;

            return GetOrderedTrophyItemContexts(user, Convert(user, questState), parameters);
        }

        public static IEnumerable<Trophies.Parameters> GetTrophyItemContexts(UserReadContext user, RaidLocationStoryBonus bonuses, MakerParams parameters = default(MakerParams))
        {
            if (bonuses == null)
            {
                return null;
            }
            return GetOrderedTrophyItemContexts(user, Convert(bonuses), parameters);
        }

        public static IEnumerable<Trophies.Parameters> GetTrophyItemContexts(UserReadContext user, AlianceAchievementBonusInfo bonuses, MakerParams parameters = default(MakerParams))
        {
            if (bonuses == null)
            {
                return null;
            }
            return GetOrderedTrophyItemContexts(user, Convert(bonuses), parameters);
        }

        /// <summary>
        /// Unlike the GetTrophyItemContexts overloads, a null or empty dictionary yields an empty
        /// sequence, not null. Keys are black market item ids and values are quantities. Items are
        /// expanded in ascending id order, and any id the static catalog does not know is skipped.
        /// </summary>
        public static IEnumerable<Trophies.Parameters> GetBlackMarketItems(UserReadContext user, Dictionary<int, int> bonuses, QuestBonusesWeights weights = null, MakerParams parameters = default(MakerParams))
        {
            if (bonuses == null || bonuses.Count == 0)
                yield break;

            foreach(var item in bonuses.OrderBy(bmi => bmi.Key))
            {
                var bItem = StaticData.Current.BlackMarketData.GetType(item.Key);
                if (bItem == null)
                {
                    continue;
                }
                // One black market item can yield zero, one or several entries, for example a
                // boost item with both a time and a speed-up part.
                foreach (var context in GetTrophiesContexts(bItem, user, item.Value, weights, parameters))
                {
                    yield return context;
                }
            }
        }

        /// <summary>
        /// Emits one troop boost entry per premium troop type whose controller reports a time
        /// boost. PremiumImpossible maps to the Boost25 fraction with weight key Unit1, and
        /// PremiumOnly maps to Boost50 with Unit2. Any other boost type adds nothing. Count is the
        /// troop amount from PremiumData, cast to long.
        /// </summary>
        public static IEnumerable<Trophies.Parameters> GetTrophiesContexts(this Troops troops, QuestBonusesWeights weights = null, MakerParams parameters = default(MakerParams))
        {
            foreach (var pair in troops.PremiumData)
            {
                // Troop types without a controller are skipped rather than reported as errors.
                var trooper = Trooper.GetController(pair.Key);

                if (trooper == null)
                {
                    continue;
                }

                var boostType = trooper.TimeBoostType;

                // TimeBoostType is an optional value; only a present value is unwrapped in the
                // switch below.
                if (boostType.IsSome() == false)
                {
                    continue;
                }

                switch (boostType.Unwrap())
                {
                    case TroopsBoostType.PremiumImpossible:
                        // The percentage text is the boost fraction multiplied by 100. The same
                        // fraction picks the icon, so it must fall within (0, 0.75], or
                        // GetTroopsBoosIconIndex throws.
                        yield return new Trophies.Parameters
                                         {
                                             Trophy = Trophies.Types.TroopsBoost
                                             , StringValue = Localizer.Instance.Localize("forms-global-variableWithPercentage", TroopsBoostTypes.Boost25 * 100)
                                             , Count = (long)pair.Value
                                             , TimeBoostIndex = GetTroopsBoosIconIndex(TroopsBoostTypes.Boost25)
                                             , Weight = weights != null ? SafeGetWeight(weights.Other, (int)TrophiesWeights.Unit1) : 0
                                             , NumberFormatRequired = parameters.ValueFormatRequired
                                         };
                        break;

                    case TroopsBoostType.PremiumOnly:
                        yield return new Trophies.Parameters
                                         {
                                             Trophy = Trophies.Types.TroopsBoost
                                             , StringValue = Localizer.Instance.Localize("forms-global-variableWithPercentage", TroopsBoostTypes.Boost50 * 100)
                                             , Count = (long)pair.Value
                                             , TimeBoostIndex = GetTroopsBoosIconIndex(TroopsBoostTypes.Boost50)
                                             , Weight = weights != null ? SafeGetWeight(weights.Other, (int)TrophiesWeights.Unit2) : 0
                                             , NumberFormatRequired = parameters.ValueFormatRequired
                                         };
                        break;
                }
            }
        }

        /// <summary>
        /// Chooses the Weight value for a resource entry. Without a table it is 0. A positive count
        /// together with a black market id means the resource came from an item pack, so the item's
        /// own weight is used; for example, quantity 3 of item 42 reads BlackMarketItems[42].
        /// Otherwise the weight is read from Other under the resource's QuestBonusTypeId.
        /// </summary>
        private static long GetResourcesSortingWeight(QuestBonusesWeights weights, int count, QuestBonusTypeId bonusTypeId, int? bmTypeId)
        {
            if (weights == null)
                return 0;

            if (count > 0 && bmTypeId.HasValue)
                return SafeGetWeight(weights.BlackMarketItems, bmTypeId.Value);

            return SafeGetWeight(weights.Other, (int)bonusTypeId);
        }

        /// <summary>
        /// Yields one entry per positive amount, in a fixed order: uranium, titanite, money, gold
        /// money, biochips, black crystals, construction items. Count carries the pack quantity,
        /// which GetTrophyWeight uses for resource trophies to choose between the plain and pack
        /// tables. With the defaults (count 0, no id), weights come from the Other table.
        /// </summary>
        public static IEnumerable<Trophies.Parameters> GetTrophiesContexts(this Resources resources, int count = 0, QuestBonusesWeights weights = null, MakerParams parameters = default(MakerParams), int? bmTypeId = null)
        {
            if (resources == null)
            {
                yield break;
            }

            // Zero and negative amounts are left out, so a Resources object with nothing positive
            // yields an empty sequence.
            if (resources.Uranium > 0)
            {
                yield return new Trophies.Parameters
                                 {
                                     Resource = ResourceTypeId.Uranium
                                     , DoubleValue = resources.Uranium
                                     , Count = count
                                     , Weight = GetResourcesSortingWeight(weights, count, QuestBonusTypeId.ResourcesUranium, bmTypeId)
                                     , NumberFormatRequired = parameters.ValueFormatRequired
                                 };
            }
            if (resources.Titanite > 0)
            {
                yield return new Trophies.Parameters
                                 {
                                     Resource = ResourceTypeId.Titanite
                                     , DoubleValue = resources.Titanite
                                     , Count = count
                                     , Weight = GetResourcesSortingWeight(weights, count, QuestBonusTypeId.ResourcesTitanium, bmTypeId)
                                     , NumberFormatRequired = parameters.ValueFormatRequired
                                 };
            }
            if (resources.Money > 0)
            {
                yield return new Trophies.Parameters
                                 {
                                     Resource = ResourceTypeId.Money
                                     , DoubleValue = resources.Money
                                     , Count = count
                                     , Weight = GetResourcesSortingWeight(weights, count, QuestBonusTypeId.ResourcesMoney, bmTypeId)
                                     , NumberFormatRequired = parameters.ValueFormatRequired
                                 };
            }
            // Gold money is the only resource that MakerParams can suppress. With
            // ExcludeBonusCrystals set, it is left out even when the amount is positive.
            if (resources.GoldMoney > 0 && !parameters.ExcludeBonusCrystals)
            {
                yield return new Trophies.Parameters
                                 {
                                     Resource = ResourceTypeId.GoldMoney
                                     , DoubleValue = resources.GoldMoney
                                     , Count = count
                                     , Weight = GetResourcesSortingWeight(weights, count, QuestBonusTypeId.ResourcesGoldMoney, bmTypeId)
                                     , NumberFormatRequired = parameters.ValueFormatRequired
                                 };
            }
            if (resources.Biochips > 0)
            {
                yield return new Trophies.Parameters
                                 {
                                     Resource = ResourceTypeId.Biochips
                                     , DoubleValue = resources.Biochips
                                     , Count = count
                                     , Weight = GetResourcesSortingWeight(weights, count, QuestBonusTypeId.ResourceBiochips, bmTypeId)
                                     , NumberFormatRequired = parameters.ValueFormatRequired
                                 };
            }
            if (resources.BlackCrystals > 0)
            {
                yield return new Trophies.Parameters
                                 {
                                     Resource = ResourceTypeId.BlackCrystals
                                     , DoubleValue = resources.BlackCrystals
                                     , Count = count
                                     , Weight = GetResourcesSortingWeight(weights, count, QuestBonusTypeId.ResourcesBlackCrystals, bmTypeId)
                                     , NumberFormatRequired = parameters.ValueFormatRequired
                                 };
            }
            if (resources.ConstructionItems > 0)
            {
                yield return new Trophies.Parameters
                                 {
                                     Resource = ResourceTypeId.ConstructionItems
                                     , DoubleValue = resources.ConstructionItems
                                     , Count = count
                                     , Weight = GetResourcesSortingWeight(weights, count, QuestBonusTypeId.ResourcesConstructionItems, bmTypeId)
                                     , NumberFormatRequired = parameters.ValueFormatRequired
                                 };
            }
        }

        /// <summary>
        /// OrderBy buffers and sorts the whole generated sequence on first enumeration. It is
        /// stable, so entries with equal weight keep the order in which the generator produced
        /// them.
        /// </summary>
        private static IEnumerable<Trophies.Parameters> GetOrderedTrophyItemContexts(UserReadContext user, CustomBonuses bonuses, MakerParams parameters)
        {
            return GetTrophyItemContexts(user, bonuses, parameters).OrderBy(GetTrophyWeight);
        }

        private static IEnumerable<Trophies.Parameters> GetOrderedTrophyItemContexts(UserReadContext user, SelectableCustomBonuses bonuses, MakerParams parameters)
        {
            return GetTrophyItemContexts(user, bonuses, parameters).OrderBy(GetTrophyWeight);
        }

        /// <summary>
        /// Core generator, in this order: experience, troop boosts, skill points, VIP points,
        /// construction blocks, black market items, inventory chests, resources and workers. Each
        /// entry reads its Weight from bonuses.Weights, or uses 0 when there is no table.
        /// </summary>
        private static IEnumerable<Trophies.Parameters> GetTrophyItemContexts(UserReadContext user, CustomBonuses bonuses, MakerParams parameters)
        {
            // Experience uses a non-zero check rather than a positive one, so a negative amount
            // still produces an entry.
            if (bonuses.Experience != 0)
            {
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.Experience
                    , DoubleValue = bonuses.Experience
                    , Count = bonuses.Experience
                    , Weight = bonuses.Weights != null ? SafeGetWeight(bonuses.Weights.Other, (int)TrophiesWeights.Experience) : 0
                    , NumberFormatRequired = parameters.ValueFormatRequired
                };
            }
            // Troops is expanded without a null check here, unlike Resources and InventoryItem
            // further down.
            foreach (var troops in bonuses.Troops.GetTrophiesContexts(bonuses.Weights, parameters))
            {
                yield return troops;
            }
            if (bonuses.SkillPoints > 0)
            {
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.SkillPoints
                    , DoubleValue = bonuses.SkillPoints
                    , Count = bonuses.SkillPoints
                    , Weight = bonuses.Weights != null ? SafeGetWeight(bonuses.Weights.Other, (int)TrophiesWeights.SkillPoints) : 0
                    , NumberFormatRequired = parameters.ValueFormatRequired
                };
            }
            if (bonuses.VipPoints > 0)
            {
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.VipPoints
                    , DoubleValue = bonuses.VipPoints
                    , Count = bonuses.VipPoints
                    , Weight = bonuses.Weights != null ? SafeGetWeight(bonuses.Weights.Other, (int)TrophiesWeights.VipPoints) : 0
                    , NumberFormatRequired = parameters.ValueFormatRequired
                };
            }
            // Construction blocks never set Weight, so it stays 0 even when a weight table is
            // present.
            if (bonuses.ConstructionBlocks > 0)
            {
                yield return new Trophies.Parameters
                {
                    Trophy = Trophies.Types.ConstructionBlocks
                    , DoubleValue = bonuses.ConstructionBlocks
                    , Count = bonuses.ConstructionBlocks
                    , NumberFormatRequired = parameters.ValueFormatRequired
                };
            }
            // Black market items are passed with the quest's weight table, so their Weight values
            // come from its BlackMarketItems section.
            foreach(var bmItem in GetBlackMarketItems(user, bonuses.BlackMarketItems, bonuses.Weights, parameters))
            {
                yield return bmItem;
            }
            if (bonuses.InventoryItem != null)
            {
                // Each quest inventory item becomes its own chest entry with Count 1.
                foreach (var inventoryItem in GetTrophiesContexts(bonuses.InventoryItem))
                {
                    yield return inventoryItem;
                }
            }
            if (bonuses.Resources != null)
            {
                // Called with count 0 and no black market id, so these resource weights are read
                // from the Other table.
                foreach (var resource in bonuses.Resources.GetTrophiesContexts(weights: bonuses.Weights, parameters: parameters))
                {
                    yield return resource;
                }
            }

            // Temporary workers are offered only when the user has no Workers data or has not
            // reached Workers.MaxCount. When Workers is null, the right-hand side is never
            // evaluated, so MaxCount is not read. The check runs at enumeration time, not when the
            // sequence is created.
            if (user.Workers == null || user.ConstructionData.ConstructionWorkersCount != user.Workers.MaxCount)
            {
                if (bonuses.ConstructionWorkers != 0)
                {
                    yield return new Trophies.Parameters
                    {
                        Trophy = Trophies.Types.Worker
                        , Count = bonuses.ConstructionWorkers
                        , Weight = bonuses.Weights != null ? SafeGetWeight(bonuses.Weights.Other, (int)TrophiesWeights.TemporalWorker) : 0
                        , NumberFormatRequired = parameters.ValueFormatRequired
                    };
                }
            }
        }

        /// <summary>
        /// Emits the fixed rewards first, then one entry for each selectable group. Base entries
        /// and group entries end up in one sequence, which the caller sorts by weight.
        /// </summary>
        private static IEnumerable<Trophies.Parameters> GetTrophyItemContexts(UserReadContext user, SelectableCustomBonuses bonuses, MakerParams parameters)
        {
            var contexts = GetTrophyItemContexts(user, bonuses as CustomBonuses, parameters);
            foreach (var context in contexts)
            {
                yield return context;
            }

            if (bonuses.SelectableBonuses != null)
            {
                foreach (var selectableBonus in bonuses.SelectableBonuses)
                {
                    // Select is lazy, and FirstOrDefault stops at the first option that produces
                    // an entry. Later options in the group are therefore never generated, and a
                    // group whose options all yield nothing contributes no entry.
                    var selectable = selectableBonus.Bonuses
                       .Select(b =>
                                   {
                                       // Only the first entry that an option generates is kept. An
                                       // option with several reward kinds is represented by the
                                       // first kind in generator order, which is not necessarily
                                       // the lightest one.
                                       var bonusContext = GetTrophyItemContexts(user, b, parameters).FirstOrDefault();
                                       if (bonusContext != null)
                                       {
                                           // Tags the entry with the option's id so it can be
                                           // traced back to the chosen option. The entry is a new
                                           // object created by the generator, so no shared record
                                           // is changed.
                                           bonusContext.SelectableId = b.Id;
                                       }
                                       return bonusContext;
                                   });

                    var first = selectable.FirstOrDefault(b => b != null);
                    if (first != null)
                    {
                        yield return first;
                    }
                }
            }
        }

        /// <summary>
        /// Inventory entries carry no Weight or format flag, so those stay at their defaults of 0
        /// and false.
        /// </summary>
        private static IEnumerable<Trophies.Parameters> GetTrophiesContexts(IEnumerable<InventoryItemQuestBonus> inventoryItems)
        {
            foreach (var invItem in inventoryItems)
            {
                yield return new Trophies.Parameters
                                 {
                                     Trophy = Trophies.Types.InventoryChest
                                     , QuestInventoryItem = invItem
                                     , Count = 1
                                 };
            }
        }

        /// <summary>
        /// Expands one black market item into display entries according to its item type, with
        /// quantity as the usual Count. Most cases take Weight from the BlackMarketItems table by
        /// item id. Some cases depend on user state: gem slot keys and workers. Item types without
        /// a case, and effect types without a case, yield nothing.
        /// </summary>
        public static IEnumerable<Trophies.Parameters> GetTrophiesContexts(this BlackMarketItem bItem, UserReadContext user, int quantity, QuestBonusesWeights weights, MakerParams parameters)
        {
            switch (bItem.ItemTypeId)
            {
                case BlackMarketItemTypeId.ResourceBoostItems:
                    // boostId stays 0 when no resource in the boost data is positive.
                    var boostId = 0;
                    // When all three resources are boosted, the index depends on the whole-day
                    // part of the duration. For example, 172800 seconds is 2 days and gives 3,
                    // while 259200 seconds is 3 days and gives 4. Both indexes sort last in
                    // GetTrophyWeight.
                    if (bItem.ResourcesBoostData.Resources.Uranium > 0 && bItem.ResourcesBoostData.Resources.Titanite > 0 && bItem.ResourcesBoostData.Resources.Money > 0)
                    {
                        var duration = TimeSpan.FromSeconds(bItem.ResourcesBoostData.DurationSeconds);
                        boostId = duration.Days < 3 ? 3 : 4;
                    }
                    else if (bItem.ResourcesBoostData.Resources.Uranium > 0)
                    {
                        boostId = GetResourceBoostIconIndex(ResourceTypeId.Uranium);
                    }
                    else if (bItem.ResourcesBoostData.Resources.Titanite > 0)
                    {
                        boostId = GetResourceBoostIconIndex(ResourceTypeId.Titanite);
                    }
                    else if (bItem.ResourcesBoostData.Resources.Money > 0)
                    {
                        boostId = GetResourceBoostIconIndex(ResourceTypeId.Money);
                    }
                    var xpValue = bItem.ResourcesBoostData.Resources.GetAny();
                    // The same boostId is used both as ResourceBoostIndex, which drives sorting,
                    // and as TimeBoostIndex. The percentage text is built from the value returned
                    // by GetAny.
                    yield return new Trophies.Parameters
                                     {
                                         ResourceBoostIndex = boostId
                                         , Trophy = Trophies.Types.ResourceBoost
                                         , DoubleValue = xpValue
                                         , StringValue = Localizer.Instance.Localize("forms-global-variableWithPercentage", xpValue)
                                         , Count = quantity
                                         , TimeBoostIndex = boostId
                                         , BoostId = bItem.Id
                                         , Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0
                                         , NumberFormatRequired = parameters.ValueFormatRequired
                                         , Duration = bItem.ResourcesBoostData.DurationSeconds
                                     };
                    break;

                case BlackMarketItemTypeId.BoostItems:
                    // A boost item can contain both a time reduction and a speed-up coefficient.
                    // In that case it yields two entries sharing the same BoostId.
                    if (bItem.BoostData.TimeSeconds > 0)
                    {
                        yield return new Trophies.Parameters
                                         {
                                             Trophy = Trophies.Types.TimeBoost
                                             , StringValue = FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(bItem.BoostData.TimeSeconds), DateFormatModes.Full)
                                             , Count = quantity
                                             , TimeBoostIndex = BlackMarketItemHelper.GetAccelerationBoostIconId((int)bItem.BoostData.TimeSeconds)
                                             , BoostId = bItem.Id
                                             , Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0
                                             , NumberFormatRequired = parameters.ValueFormatRequired
                                         };
                    }
                    // The displayed percentage is one minus the coefficient. For example, a
                    // coefficient of 0.75 shows 25 with icon 0, and 0.5 shows 50 with icon 1. A
                    // coefficient above 0.75 makes the icon lookup throw.
                    if (bItem.BoostData.SpeedUpCoeficient > 0)
                    {
                        yield return new Trophies.Parameters
                                         {
                                             Trophy = Trophies.Types.TroopsBoost
                                             , StringValue = Localizer.Instance.Localize("forms-global-variableWithPercentage", (1 - bItem.BoostData.SpeedUpCoeficient) * 100)
                                             , Count = quantity
                                             , TimeBoostIndex = GetTroopsBoosIconIndex(bItem.BoostData.SpeedUpCoeficient)
                                             , BoostId = bItem.Id
                                             , Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0
                                             , NumberFormatRequired = parameters.ValueFormatRequired
                                         };
                    }
                    break;

                case BlackMarketItemTypeId.ResourceItems:
                    // Passes the item id and quantity so that the resource entries take their
                    // weights from the item's black market entry, as long as quantity is positive.
                    foreach(var contextOut in GetTrophiesContexts(bItem.ResourcesData.Resources, count: quantity, weights: weights, parameters: parameters, bmTypeId: bItem.Id))
                    {
                        yield return contextOut;
                    }
                    break;

                case BlackMarketItemTypeId.VipPointItems:
                    // Items worth less than one point produce no entry.
                    if (bItem.VipPointsData.Points >= 1)
                    {
                        yield return new Trophies.Parameters
                                         {
                                             Trophy = Trophies.Types.VipPointsItem
                                             , DoubleValue = bItem.VipPointsData.Points
                                             , Count = quantity
                                             , Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0
                                             , NumberFormatRequired = parameters.ValueFormatRequired
                                         };
                    }
                    break;

                case BlackMarketItemTypeId.VipActivatorItems:
                    yield return new Trophies.Parameters
                                     {
                                         Trophy = Trophies.Types.VipActivator
                                         , DoubleValue = bItem.VipActivatorData.DurationSeconds
                                         , Count = quantity
                                         , Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0
                                         , NumberFormatRequired = parameters.ValueFormatRequired
                                     };
                    break;

                case BlackMarketItemTypeId.GemChestItems:
                    // GemChestCantBeOpen is always set for chests that come from black market
                    // rewards.
                    yield return new Trophies.Parameters
                                     {
                                         Trophy = Trophies.Types.GemChest
                                         , TypeId = bItem.Id
                                         , Count = quantity
                                         , GemChestCantBeOpen = true
                                         , Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0
                                         , NumberFormatRequired = parameters.ValueFormatRequired
                                     };
                    break;

                case BlackMarketItemTypeId.GemRemovalItems:
                    yield return new Trophies.Parameters
                                     {
                                         Trophy = Trophies.Types.GemRemoval
                                         , TypeId = bItem.Id
                                         , Count = quantity
                                         , Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0
                                         , GemLevel = bItem.GemRemovalData.GemLevelTo
                                         , NumberFormatRequired = parameters.ValueFormatRequired
                                     };
                    break;

                case BlackMarketItemTypeId.SlotActivatorItems:
                    // A slot key is offered only when UserHasAllKeys reports a mismatch, so the
                    // entry depends on the user's gem state at enumeration time.
                    if (!UserHasAllKeys(user))
                    {
                        yield return new Trophies.Parameters
                                         {
                                             Trophy = Trophies.Types.GemSlotKey
                                             , Count = quantity
                                             , Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0
                                             , NumberFormatRequired = parameters.ValueFormatRequired
                                         };
                    }
                    break;

                case BlackMarketItemTypeId.SectorTeleportItems:
                    // This case sets no Weight, so it stays 0. Directed teleports are those whose
                    // data is not random.
                    yield return new Trophies.Parameters
                                     {
                                         Trophy = Trophies.Types.SectorTeleport
                                         , Count = quantity
                                         , SectorTeleportDirectedType = !bItem.SectorTeleportData.Random
                                         , NumberFormatRequired = parameters.ValueFormatRequired
                                     };
                    break;

                case BlackMarketItemTypeId.UpgradePackItems:
                    yield return new Trophies.Parameters
                                     {
                                         Trophy = Trophies.Types.UpgradePack
                                         , Count = quantity
                                         , DoubleValue = bItem.PackData.ItemCount
                                         , PackType = bItem.PackData.Type
                                         , Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0
                                         , NumberFormatRequired = parameters.ValueFormatRequired
                                     };
                    break;

                case BlackMarketItemTypeId.InventoryKeyItems:
                    // A chest-type key item is displayed as a chest: it uses the key data's own
                    // Count instead of the reward quantity, stores the rareness as a number in
                    // DoubleValue, and does not set the number format flag.
                    if (bItem.IsInventoryChestItem)
                    {
                        yield return new Trophies.Parameters
                                         {
                                             Trophy = Trophies.Types.InventoryChest
                                             , TypeId = bItem.InventoryKeyData.RequiredTechnology                                             
                                             , DoubleValue = (int)bItem.InventoryKeyData.Rareness
                                             , Count = bItem.InventoryKeyData.Count
                                             , Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0
                                             , StringValue = bItem.Name
                                         };
                    }
                    else
                    {
                        yield return new Trophies.Parameters
                                         {
                                             Trophy = Trophies.Types.InventoryKey
                                             , InventoryKey = bItem.InventoryKeyData
                                             , Count = quantity
                                             , DoubleValue = 1
                                             , Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0                                             
                                             , NumberFormatRequired = parameters.ValueFormatRequired
                                         };
                    }
                    break;

                case BlackMarketItemTypeId.DiscardSkillItems:
                    yield return new Trophies.Parameters
                                     {
                                         Trophy = Trophies.Types.DiscardSkill
                                         , Count = quantity
                                         , DoubleValue = 1 // Left it 1, EVNT-3319
                                         , Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0
                                         , NumberFormatRequired = parameters.ValueFormatRequired

                                     };
                    break;

                case BlackMarketItemTypeId.UpdateSectorItems:
                    yield return new Trophies.Parameters
                                     {
                                         Trophy = Trophies.Types.SectorUpgradeItem
                                         , UpdateSectorType = bItem.UpdateSectorData.Type
                                         , Count = quantity
                                         , DoubleValue = 1 // Left it 1, EVNT-3319
                                         , Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0
                                         , NumberFormatRequired = parameters.ValueFormatRequired
                                     };
                    break;

                case BlackMarketItemTypeId.ConstructionPointItems:
                    // DoubleValue holds the total points across the whole quantity. For example,
                    // 50 points per item with quantity 3 gives 150.
                    yield return new Trophies.Parameters
                                     {
                                         Trophy = Trophies.Types.ConstructionBlocks
                                         , DoubleValue = bItem.ConstructionPointsData.ConstructionPoints * quantity
                                         , Count = quantity
                                         , Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0
                                         , NumberFormatRequired = parameters.ValueFormatRequired
                                     };
                    break;

                case BlackMarketItemTypeId.ConstructionWorkerItems:
                    
                    // Uses the same worker-cap check as quest workers, and takes its weight from
                    // the Other table under TemporalWorker rather than from the item id.
                    if (user.Workers == null || user.ConstructionData.ConstructionWorkersCount != user.Workers.MaxCount)
                    {
                        yield return new Trophies.Parameters
                                         {
                                             Trophy = Trophies.Types.TemporalWorker
                                             , Count = quantity
                                             , Weight = weights != null ? SafeGetWeight(weights.Other, (int)TrophiesWeights.TemporalWorker) : 0
                                             , NumberFormatRequired = parameters.ValueFormatRequired
                                         };
                    }
                    break;

                case BlackMarketItemTypeId.ResourceConsumptionItems:
                    // The icon index comes from BlackMarketItemHelper, and DoubleValue holds the
                    // effect duration in seconds rather than the percentage.
                    yield return new Trophies.Parameters
                                     {
                                         ResourceBoostIndex = BlackMarketItemHelper.GetConsumptionBoostIconId(bItem)
                                         , Trophy = Trophies.Types.ConsumptionReduce
                                         , StringValue = Localizer.Instance.Localize("forms-global-variableWithPercentage", bItem.ResourceConsumptionData.Resources.GetAny())
                                         , Count = quantity
                                         , DoubleValue = bItem.ResourceConsumptionData.DurationSeconds
                                         , Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0
                                         , NumberFormatRequired = parameters.ValueFormatRequired
                                     };
                    break;

                case BlackMarketItemTypeId.ResetDailyItems:
                    yield return new Trophies.Parameters
                                     {
                                         Trophy = Trophies.Types.ResetDaily
                                         , Count = quantity
                                         , DailyQuestKind = (int)bItem.ResetDaily.DailyQuestKind
                                         , NumberFormatRequired = parameters.ValueFormatRequired
                                         , StringValue = bItem.Name
                                         , Weight = weights != null ? SafeGetWeight(weights.BlackMarketItems, bItem.Id) : 0
                                     };
                    break;

                case BlackMarketItemTypeId.EffectItems:
                    // Attack and defense power bonuses share one entry type. A missing Power value
                    // becomes 0.
                    switch (bItem.EffectData.TypeId)
                    {
                        case EffectTypeId.UserAttackPowerBonus:
                        case EffectTypeId.UserDefensePowerBonus:
                            yield return new Trophies.Parameters
                                             {
                                                 Trophy = Trophies.Types.IncreasePowerItem
                                                 , Count = quantity
                                                 , DoubleValue = bItem.EffectData.Power ?? 0
                                                 , TypeId = bItem.Id
                                                 , Duration = bItem.EffectData.TimeSeconds
                                                 , NumberFormatRequired = parameters.ValueFormatRequired
                                                 , StringValue = bItem.Name
                                             };
                            break;
                        case EffectTypeId.UserAutoMoveTroopsBunker:
                            // DoubleValue and Duration both hold the effect time in seconds.
                            // TypeId is the item id offset by a fixed constant.
                            yield return new Trophies.Parameters
                                             {
                                                 Trophy = Trophies.Types.AutoMoveTroopsBunkerItem
                                                 , Count = quantity
                                                 , DoubleValue = bItem.EffectData.TimeSeconds
                                                 , TypeId = bItem.Id - 10055
                                                 , Duration = bItem.EffectData.TimeSeconds
                                                 , NumberFormatRequired = parameters.ValueFormatRequired
                                             };
                            break;
                    }
                    break;

                case BlackMarketItemTypeId.CancelUnitItems:
                    // Only the type, count and name are set, so Weight stays 0 and the format flag
                    // stays false.
                    yield return new Trophies.Parameters
                                     {
                                         Trophy = Trophies.Types.CancelUnitItem
                                         , Count = quantity
                                         , StringValue = bItem.Name
                                     };
                    break;
                case BlackMarketItemTypeId.AdditionalRaidLocationsItems:
                    // Only the type and count are set, so this entry has no weight and no display
                    // value.
                    yield return new Trophies.Parameters
                    {
                        Trophy = Trophies.Types.AdditionalRaidLocationsItem
                        , Count = quantity
                    };
                    break;
            }
        }

        /// <summary>
        /// Subtracts the user's active gem count from 3 and compares the result with the slot
        /// activators held in the warehouse. It returns true only when the two are exactly equal.
        /// For example, with 1 active gem, 2 keys are needed: 2 keys in stock gives true, while 1
        /// or 3 gives false.
        /// </summary>
        private static bool UserHasAllKeys(UserReadContext user)
        {
            var activeKeysCount = 3 - user.Gem.ActiveGemsCount;
            var alreadyHaveKeysInWarehouse = user.BlackMarket.GetItemsCount((int)BlackMarketItemId.SlotActivator);
            return activeKeysCount - alreadyHaveKeysInWarehouse == 0;
        }

        /// <summary>
        /// Common shape that every reward source is mapped into before generation. Fields that a
        /// source does not map keep their defaults (0 or null), and the generator skips them.
        /// </summary>
        private class CustomBonuses
        {
            /// <summary>
            /// Set only on selectable options, from BonusesId, and copied onto generated entries as
            /// SelectableId.
            /// </summary>
            public int Id;
            public Resources Resources;
            public Troops Troops;
            public long Experience;
            public int SkillPoints;
            public int VipPoints;
            /// <summary>
            /// Maps black market item id to quantity.
            /// </summary>
            public Dictionary<int, int> BlackMarketItems;
            public int ConstructionWorkers;
            /// <summary>
            /// Optional per-item weight table. When it is null, every generated Weight is 0.
            /// </summary>
            public QuestBonusesWeights Weights;
            public List<InventoryItemQuestBonus> InventoryItem;
            public int ConstructionBlocks;
        }

        /// <summary>
        /// Fixed quest rewards plus alternative reward groups. Each group contributes at most one
        /// entry when expanded.
        /// </summary>
        private class SelectableCustomBonuses : CustomBonuses
        {
            public List<SelectableBonus> SelectableBonuses;

            public SelectableCustomBonuses()
            {
            }

            /// <summary>
            /// Copies every field of the source except Id. The BlackMarketItems dictionary and
            /// InventoryItem list are shared with the source, not duplicated.
            /// </summary>
            public SelectableCustomBonuses(CustomBonuses bonuses)
            {
                Resources           = bonuses.Resources;
                Troops              = bonuses.Troops;
                Experience          = bonuses.Experience;
                SkillPoints         = bonuses.SkillPoints;
                VipPoints           = bonuses.VipPoints;
                BlackMarketItems    = bonuses.BlackMarketItems;
                ConstructionWorkers = bonuses.ConstructionWorkers;
                Weights             = bonuses.Weights;
                InventoryItem       = bonuses.InventoryItem;
                ConstructionBlocks  = bonuses.ConstructionBlocks;
            }
        }

        /// <summary>
        /// One group of alternative rewards. Each element is a complete bonus set, tagged with its
        /// own Id.
        /// </summary>
        private class SelectableBonus
        {
            public List<CustomBonuses> Bonuses;
        }

        /// <summary>
        /// Generation options. The default value, used by every optional parameter, leaves gold
        /// money included and the number format flag off.
        /// </summary>
        public struct MakerParams
        {
            /// <summary>
            /// When true, gold money amounts are left out of resource expansion.
            /// </summary>
            public bool ExcludeBonusCrystals;
            /// <summary>
            /// Copied onto most generated entries as NumberFormatRequired.
            /// </summary>
            public bool ValueFormatRequired;
        }
    }
}

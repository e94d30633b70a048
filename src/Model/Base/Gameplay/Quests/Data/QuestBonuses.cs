/*
 * Holds a quest's reward bundle as JSON-mapped fields and builds new bundles from it. Merge adds
 * another bundle, Scale multiplies by a coefficient, and Substract removes another bundle.
 * ScaleMinMax maps a collected count onto one bonus value, which ScaleByCount then writes into
 * every reward kind present. Each of these methods starts from Clone and returns that new object
 * rather than this one. GetMaxBonusValue supplies the top of the ScaleMinMax range, and IsEmpty
 * decides whether any reward remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Technologies;
using Assets.Model.Base.Gameplay.Troops;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
    public class QuestBonuses
    {
        [Json.Json("i")] public int BonusesId;
        [Json.Json("r")] public Resources Resources;
        [Json.Json("d")] public List<DrawingPart> DrawingParts;
        [Json.Json("t")] public Assets.Model.Base.Gameplay.Troops.Troops Troops;
        [Json.Json("e")] public long Experience;
        [Json.Json("s")] public int SkillPoints;
        [Json.Json("v")] public int VipPoints;
        [Json.Json("a")] public List<int> ArtifactTypes;
        [Json.Json("k")] public List<int> SectorSkinTypes;
        [Json.Json("b")] public Dictionary<int, int> BlackMarketItems;
        [Json.Json("w")] public int ConstructionWorkers;
        [Json.Json("nb")] public List<int> NonItemBonuses;
        [Json.Json("ii")] public List<InventoryItemQuestBonus> InventoryItems;
        [Json.Json("c")] public int ConstructionBlocks;
        
        /// <summary>
        /// MinUserCollectedCount through BonusValueStep drive ScaleMinMax. Counts below Min get
        /// FloorBonusValue, and counts at or above Max keep the bundle as it is. Counts in between
        /// are interpolated from MinBonusValue up to GetMaxBonusValue, rounded down to a multiple
        /// of BonusValueStep when it is positive, and raised to FloorBonusValue if lower.
        /// </summary>
        [Json.Json("un")] public int MinUserCollectedCount;
        [Json.Json("ux")] public int MaxUserCollectedCount;
        [Json.Json("bz")] public int FloorBonusValue;
        [Json.Json("bn")] public int MinBonusValue;
        [Json.Json("bs")] public int BonusValueStep;
        [Json.Json("z")] public int? BonusMiniGameCoin;

        /// <summary>
        /// Merge keeps this true only when both merged bundles set it.
        /// </summary>
        [Json.Json("m")] public bool MoveTroopsBonusToBunker;
        [Json.Json("g")] public QuestBonusesWeights Weights;

        /// <summary>
        /// Returns a clone of this combined with bonuses, or the plain clone when bonuses is null.
        /// Lists are concatenated with duplicates kept, and counters are added only when the
        /// argument's value is positive. Resources are added only when the argument's are not
        /// negative, troops are added whenever present, and black-market counts are summed per key.
        /// Missing target collections are created on demand so a bundle that had none can still
        /// receive the argument's values.
        /// </summary>
        public QuestBonuses Merge(QuestBonuses bonuses)
        {
            QuestBonuses newBonuses = Clone();
            if (bonuses == null) return newBonuses;
            if (bonuses.ArtifactTypes != null && bonuses.ArtifactTypes.Count > 0)
            {
                if (newBonuses.ArtifactTypes == null)
                {
                    newBonuses.ArtifactTypes = new List<int>();
                }
                newBonuses.ArtifactTypes.AddRange(bonuses.ArtifactTypes);
            }
            if (bonuses.DrawingParts != null && bonuses.DrawingParts.Count > 0)
            {
                if (newBonuses.DrawingParts == null)
                {
                    newBonuses.DrawingParts = new List<DrawingPart>();
                }
                newBonuses.DrawingParts.AddRange(bonuses.DrawingParts);
            }
            if (bonuses.Experience > 0)
            {
                newBonuses.Experience = newBonuses.Experience + bonuses.Experience;
            }
            // Resources that IsNegative reports as negative are skipped entirely rather than
            // lowering the merged total.
            if (bonuses.Resources != null && !bonuses.Resources.IsNegative())
            {
                if (newBonuses.Resources == null)
                {
                    newBonuses.Resources = new Resources();
                }
                newBonuses.Resources.Add(bonuses.Resources);
            }
            if (bonuses.SkillPoints > 0)
            {
                newBonuses.SkillPoints = newBonuses.SkillPoints + bonuses.SkillPoints;
            }
            if (bonuses.VipPoints > 0)
            {
                newBonuses.VipPoints = newBonuses.VipPoints + bonuses.VipPoints;
            }
            if (bonuses.Troops != null)
            {
                if (newBonuses.Troops == null)
                {
                    newBonuses.Troops = new Assets.Model.Base.Gameplay.Troops.Troops();
                }
                newBonuses.Troops.AddTroops(bonuses.Troops);
            }
            if (bonuses.BlackMarketItems != null)
            {
                if (newBonuses.BlackMarketItems == null)
                {
                    newBonuses.BlackMarketItems = new Dictionary<int, int>();
                }
                // Per-key sum: {1:2} merged with {1:3, 4:1} gives {1:5, 4:1}.
                foreach (KeyValuePair<int, int> k in bonuses.BlackMarketItems)
                {
                    if (newBonuses.BlackMarketItems.ContainsKey(k.Key))
                    {
                        newBonuses.BlackMarketItems[k.Key] = newBonuses.BlackMarketItems[k.Key] + k.Value;
                    }
                    else
                    {
                        newBonuses.BlackMarketItems[k.Key] = k.Value;
                    }
                }
            }
            if (bonuses.ConstructionBlocks > 0)
            {
                newBonuses.ConstructionBlocks = newBonuses.ConstructionBlocks + bonuses.ConstructionBlocks;
            }
            if (bonuses.ConstructionWorkers > 0)
            {
                newBonuses.ConstructionWorkers = newBonuses.ConstructionWorkers + bonuses.ConstructionWorkers;
            }
            newBonuses.MoveTroopsBonusToBunker = MoveTroopsBonusToBunker && bonuses.MoveTroopsBonusToBunker;
            if (bonuses.InventoryItems != null)
            {
                if (newBonuses.InventoryItems == null)
                {
                    newBonuses.InventoryItems = new List<InventoryItemQuestBonus>();
                }
                newBonuses.InventoryItems.AddRange(bonuses.InventoryItems);
            }
            return newBonuses;
        }

        /// <summary>
        /// A bundle counts as empty when every list is null or empty, troops have zero capacity,
        /// and resources are missing, negative or below a capacity of 1.0. All counters must also
        /// be zero and black-market counts must sum to zero. MoveTroopsBonusToBunker, the
        /// ScaleMinMax settings, Weights and BonusMiniGameCoin do not affect the result.
        /// </summary>
        public bool IsEmpty()
        {
            return (ArtifactTypes == null || ArtifactTypes.Count == 0) && (DrawingParts == null || DrawingParts.Count == 0) && (this.Troops == null || this.Troops.Capacity() == 0) && (Resources == null || Resources.Capacity() < 1.0 || Resources.IsNegative()) && (SkillPoints == 0 && Experience == 0 && VipPoints == 0 && ConstructionBlocks == 0 && ConstructionWorkers == 0 && (BlackMarketItems == null || BlackMarketItems.Values.Sum() == 0) && (NonItemBonuses == null || NonItemBonuses.Count == 0) && (InventoryItems == null || InventoryItems.Count == 0));
        }

        /// <summary>
        /// Example: Min=10, Max=110, MinBonusValue=5, a max bonus of 105, step 10, floor 20 and a
        /// count of 60. The per-item value is (105-5)/100 = 1.0 and the raw value is (60-10)*1.0+5
        /// = 55. Stepping gives 50, which passes the floor, so ScaleByCount(50) is returned.
        /// </summary>
        public QuestBonuses ScaleMinMax(long userCollectedCount)
        {
            // Below the range the floor value is applied directly, with no interpolation.
            if (userCollectedCount < MinUserCollectedCount)
            {
                return ScaleByCount(FloorBonusValue);
            }
            QuestBonuses result = Clone();
            // At or above the top of the range the unscaled clone is returned. Reaching the
            // division below therefore implies Max > Min, so the divisor is never zero.
            if (userCollectedCount >= MaxUserCollectedCount)
            {
                return result;
            }
            double maxBonusValue = result.GetMaxBonusValue();
            double valuePerItem = (maxBonusValue - result.MinBonusValue) / (double)(result.MaxUserCollectedCount - result.MinUserCollectedCount);
            // The cast truncates toward zero, so a raw value of 54.9 becomes 54.
            var bonusValue = (int)((userCollectedCount - result.MinUserCollectedCount) * valuePerItem + result.MinBonusValue);
            if (BonusValueStep > 0)
            {
                // Integer division rounds down to a multiple of the step, e.g. 57 with step 10
                // becomes 50.
                bonusValue = bonusValue / BonusValueStep * BonusValueStep;
            }
            // The floor is applied after stepping, so it can lift the value to one that is not a
            // step multiple.
            if (bonusValue < result.FloorBonusValue)
            {
                bonusValue = result.FloorBonusValue;
            }
            result = ScaleByCount(bonusValue);
            return result;
        }

        /// <summary>
        /// Replaces the amount of every reward kind present with count. Each positive resource,
        /// counter and troop type is set to count, every black-market entry gets count, and lists
        /// keep only their first count items. Kinds that are zero, null or empty stay so. Example:
        /// gold 500 plus three drawing parts, with count 2, become gold 2 plus the first two parts.
        /// </summary>
        public QuestBonuses ScaleByCount(int count)
        {
            QuestBonuses result = Clone();
            // Negative resources are left untouched.
            if (result.Resources != null && !result.Resources.IsNegative())
            {
                if (result.Resources.GoldMoney > 0.0)
                {
                    result.Resources.GoldMoney = count;
                }
                if (result.Resources.Uranium > 0.0)
                {
                    result.Resources.Uranium = count;
                }
                if (result.Resources.Titanite > 0.0)
                {
                    result.Resources.Titanite = count;
                }
                if (result.Resources.Money > 0.0)
                {
                    result.Resources.Money = count;
                }
                if (result.Resources.Biochips > 0.0)
                {
                    result.Resources.Biochips = count;
                }
                if (result.Resources.BlackCrystals > 0.0)
                {
                    result.Resources.BlackCrystals = count;
                }
            }
            if (result.DrawingParts != null && result.DrawingParts.Count > 0)
            {
                // Take never grows a list, so a count above the length keeps every item, and a
                // count of zero or less empties it.
                result.DrawingParts = result.DrawingParts.Take(count).ToList();
            }
            if (result.Troops != null && result.Troops.Capacity() > 0)
            {
                // Keys are copied to a list first so the dictionary can be written inside the loop
                // without enumerating it directly.
                foreach (int key in result.Troops.CountByType.Keys.ToList())
                {
                    result.Troops.CountByType[key] = count;
                }
            }
            if (result.Experience > 0)
            {
                result.Experience = count;
            }
            if (result.SkillPoints > 0)
            {
                result.SkillPoints = count;
            }
            if (result.VipPoints > 0)
            {
                result.VipPoints = count;
            }
            if (result.ConstructionBlocks > 0)
            {
                result.ConstructionBlocks = count;
            }
            if (result.ConstructionWorkers > 0)
            {
                result.ConstructionWorkers = count;
            }
            if (result.ArtifactTypes != null && result.ArtifactTypes.Count > 0)
            {
                result.ArtifactTypes = result.ArtifactTypes.Take(count).ToList();
            }
            // Reads this instance's dictionary; every key is kept and gets count, whatever its old
            // quantity.
            if (BlackMarketItems != null && BlackMarketItems.Values.Sum() > 0)
            {
                result.BlackMarketItems = BlackMarketItems.ToDictionary((KeyValuePair<int, int> k) => k.Key, (KeyValuePair<int, int> k) => count);
            }
            if (result.InventoryItems != null && result.InventoryItems.Count > 0)
            {
                result.InventoryItems = result.InventoryItems.Take(count).ToList();
            }
            return result;
        }

        /// <summary>
        /// Returns the amount of the first non-empty reward kind in a fixed priority order, not the
        /// largest one. The order is GoldMoney, Uranium, Titanite, Money, Biochips, BlackCrystals,
        /// drawing parts, troop capacity, experience, skill points, VIP points, construction
        /// blocks, workers, artifacts, the black-market total and finally inventory items. Lists
        /// count their items. With none of these present it falls back to MinUserCollectedCount.
        /// </summary>
        public int GetMaxBonusValue()
        {
            if (Resources != null && !Resources.IsNegative())
            {
                if (Resources.GoldMoney > 0.0)
                {
                    // Convert.ToInt32 rounds a fractional amount to the nearest integer, with
                    // halves going to even. It throws OverflowException when the value is outside
                    // the int range.
                    return Convert.ToInt32(Resources.GoldMoney);
                }
                if (Resources.Uranium > 0.0)
                {
                    return Convert.ToInt32(Resources.Uranium);
                }
                if (Resources.Titanite > 0.0)
                {
                    return Convert.ToInt32(Resources.Titanite);
                }
                if (Resources.Money > 0.0)
                {
                    return Convert.ToInt32(Resources.Money);
                }
                if (Resources.Biochips > 0.0)
                {
                    return Convert.ToInt32(Resources.Biochips);
                }
                if (Resources.BlackCrystals > 0.0)
                {
                    return Convert.ToInt32(Resources.BlackCrystals);
                }
            }
            if (DrawingParts != null && DrawingParts.Count > 0)
            {
                return DrawingParts.Count;
            }
            if (this.Troops != null && this.Troops.Capacity() > 0)
            {
                return Convert.ToInt32(this.Troops.Capacity());
            }
            if (Experience > 0)
            {
                return Convert.ToInt32(Experience);
            }
            if (SkillPoints > 0)
            {
                return Convert.ToInt32(SkillPoints);
            }
            if (VipPoints > 0)
            {
                return VipPoints;
            }
            if (ConstructionBlocks > 0)
            {
                return ConstructionBlocks;
            }
            if (ConstructionWorkers > 0)
            {
                return ConstructionWorkers;
            }
            if (ArtifactTypes != null && ArtifactTypes.Count > 0)
            {
                return ArtifactTypes.Count;
            }
            if (BlackMarketItems != null)
            {
                int itemCount = BlackMarketItems.Values.Sum();
                if (itemCount > 0)
                {
                    return itemCount;
                }
            }
            if (InventoryItems != null && InventoryItems.Count > 0)
            {
                return InventoryItems.Count;
            }
            return MinUserCollectedCount;
        }

        /// <summary>
        /// Multiplies each reward by coef, with a different rounding per field. Experience and
        /// skill points round half away from zero, VIP points round down, and construction blocks
        /// truncate; construction workers stay as cloned. Example with coef 1.5 and 3 of each:
        /// experience 4.5 → 5, VIP 4.5 → 4, blocks 4.5 → 4.
        /// </summary>
        public QuestBonuses Scale(double coef)
        {
            QuestBonuses result = Clone();
            result.Experience = (long)Math.Round(result.Experience * coef, MidpointRounding.AwayFromZero);
            result.SkillPoints = (int)Math.Round(result.SkillPoints * coef, MidpointRounding.AwayFromZero);
            result.VipPoints = (int)Math.Floor(result.VipPoints * coef);
            result.ConstructionBlocks = (int)(result.ConstructionBlocks * coef);
            if (result.Resources != null && !result.Resources.IsNegative())
            {
                result.Resources.Scale(coef);
            }
            if (result.Troops != null)
            {
                result.Troops.ScaleTroops(coef);
            }
            if (result.DrawingParts != null)
            {
                // The list is cut to its first round(count*coef) items. Because Take never adds
                // items, a coef above 1 leaves it whole.
                result.DrawingParts = result.DrawingParts.Take((int)Math.Round(result.DrawingParts.Count * coef, MidpointRounding.AwayFromZero)).ToList();
            }
            if (result.ArtifactTypes != null)
            {
                result.ArtifactTypes = result.ArtifactTypes.Take((int)Math.Round(result.ArtifactTypes.Count * coef, MidpointRounding.AwayFromZero)).ToList();
            }
            if (result.BlackMarketItems != null)
            {
                var scaledItems = new Dictionary<int, int>();
                foreach (KeyValuePair<int, int> k in result.BlackMarketItems)
                {
                    // Entries that round to zero are dropped, e.g. 1 item at coef 0.4 rounds to 0
                    // and disappears.
                    var scaledCount = (int)Math.Round(k.Value * coef, MidpointRounding.AwayFromZero);
                    if (scaledCount > 0)
                    {
                        scaledItems.Add(k.Key, scaledCount);
                    }
                }
                result.BlackMarketItems = scaledItems;
            }
            if (result.InventoryItems != null)
            {
                result.InventoryItems = result.InventoryItems.Take((int)Math.Round(result.InventoryItems.Count * coef, MidpointRounding.AwayFromZero)).ToList();
            }
            return result;
        }

        /// <summary>
        /// Removes bonus from a clone of this, clamping at zero instead of going negative; a null
        /// bonus returns null rather than a clone. Counters become max(0, this - bonus), and
        /// resources are subtracted only when both sides are non-negative. List kinds drop every
        /// element that Contains finds in bonus's list, so all duplicates of a matched value go at
        /// once. Black-market counts are reduced per key, zero entries are dropped, and keys found
        /// only in bonus are ignored.
        /// </summary>
        public QuestBonuses Substract(QuestBonuses bonus)
        {
            if (bonus == null)
            {
                return null;
            }
            QuestBonuses cloned = Clone();
            // Example: 100 experience minus 150 gives 0, not -50.
            cloned.Experience = (bonus.Experience <= cloned.Experience) ? (cloned.Experience - bonus.Experience) : 0L;
            cloned.SkillPoints = ((bonus.SkillPoints <= cloned.SkillPoints) ? (cloned.SkillPoints - bonus.SkillPoints) : 0);
            cloned.VipPoints = ((bonus.VipPoints <= cloned.VipPoints) ? (cloned.VipPoints - bonus.VipPoints) : 0);
            cloned.ConstructionBlocks = ((bonus.ConstructionBlocks <= cloned.ConstructionBlocks) ? (cloned.ConstructionBlocks - bonus.ConstructionBlocks) : 0);
            if (cloned.Resources != null && !cloned.Resources.IsNegative() && bonus.Resources != null && !bonus.Resources.IsNegative())
            {
                cloned.Resources.Substract(bonus.Resources);
            }
            if (cloned.Troops != null && bonus.Troops != null)
            {
                cloned.Troops.RemoveTroopsSafe(bonus.Troops);
            }
            if (cloned.DrawingParts != null && bonus.DrawingParts != null)
            {
                cloned.DrawingParts = cloned.DrawingParts.Where((DrawingPart d) => !bonus.DrawingParts.Contains(d)).ToList();
            }
            if (cloned.ArtifactTypes != null && bonus.ArtifactTypes != null)
            {
                cloned.ArtifactTypes = cloned.ArtifactTypes.Where((int a) => !bonus.ArtifactTypes.Contains(a)).ToList();
            }
            if (cloned.BlackMarketItems != null && bonus.BlackMarketItems != null)
            {
                var remainingItems = new Dictionary<int, int>();
                foreach (KeyValuePair<int, int> k in cloned.BlackMarketItems)
                {
                    var remaining = k.Value;
                    if (bonus.BlackMarketItems.ContainsKey(k.Key))
                    {
                        var subtracted = bonus.BlackMarketItems[k.Key];
                        remaining = ((subtracted <= k.Value) ? (k.Value - subtracted) : 0);
                    }
                    if (remaining > 0)
                    {
                        remainingItems.Add(k.Key, remaining);
                    }
                }
                cloned.BlackMarketItems = remainingItems;
            }
            if (cloned.InventoryItems != null && bonus.InventoryItems != null)
            {
                cloned.InventoryItems = cloned.InventoryItems.Where(i => !bonus.InventoryItems.Contains(i)).ToList();
            }
            return cloned;
        }

        /// <summary>
        /// Builds a new instance from the listed fields only. Lists and the dictionary get new
        /// containers holding the same elements, while Resources and Troops go through their own
        /// Clone and copy constructor. NonItemBonuses, MoveTroopsBonusToBunker, Weights and
        /// BonusMiniGameCoin come out at their defaults, so every method built on Clone starts from
        /// those defaults.
        /// </summary>
        public QuestBonuses Clone()
        {
            return new QuestBonuses
            {
                BonusesId = BonusesId,
                Resources = ((Resources != null) ? Resources.Clone() : null),
                DrawingParts = ((DrawingParts != null) ? new List<DrawingPart>(DrawingParts) : null),
                Troops = ((this.Troops != null) ? new Assets.Model.Base.Gameplay.Troops.Troops(this.Troops) : null),
                Experience = Experience,
                SkillPoints = SkillPoints,
                ArtifactTypes = ((ArtifactTypes != null) ? new List<int>(ArtifactTypes) : null),
                BlackMarketItems = ((BlackMarketItems != null) ? BlackMarketItems.ToDictionary((KeyValuePair<int, int> k) => k.Key, (KeyValuePair<int, int> k) => k.Value) : null),
                VipPoints = VipPoints,
                InventoryItems = ((InventoryItems != null) ? new List<InventoryItemQuestBonus>(InventoryItems) : null),
                MinUserCollectedCount = MinUserCollectedCount,
                MaxUserCollectedCount = MaxUserCollectedCount,
                FloorBonusValue = FloorBonusValue,
                MinBonusValue = MinBonusValue,
                BonusValueStep = BonusValueStep,
                ConstructionBlocks = ConstructionBlocks,
                ConstructionWorkers = ConstructionWorkers
            };
        }
    }
}

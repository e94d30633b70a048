/*
 * Holds the contents of one reward as JSON fields with one-letter keys, and combines two rewards
 * with Merge. Merge never touches either input: it first copies this prize, making new lists,
 * dictionaries, resources and troops, then adds the other prize's amounts into that copy. Numbers
 * are summed, lists are concatenated, and black market items are summed per item id. For example,
 * {5:2} merged with {5:1, 7:4} gives {5:3, 7:4}.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Technologies;

namespace Assets.Model.Base.Gameplay
{
    /// <summary>
    /// A reward given to the user (level-up, rating, chest, loyalty day, bonus pack). The keys are
    /// those of the quest bonuses.
    /// </summary>
    public class UserPrize
    {
        [JsonAttribute("r")]
        public Resources Resources;

        [JsonAttribute("d")]
        public List<DrawingPart> DrawingParts;

        [JsonAttribute("t")]
        public Troops.Troops Troops;

        [JsonAttribute("e")]
        public long Experience;

        [JsonAttribute("s")]
        public int SkillPoints;

        [JsonAttribute("v")]
        public int VipPoints;

        [JsonAttribute("a")]
        public List<int> ArtifactTypes;

        [JsonAttribute("b")]
        public Dictionary<int, int> BlackMarketItems;

        [JsonAttribute("c")]
        public int ConstructionBlocks;

        [JsonAttribute("m")]
        public bool MoveTroopsBonusToBunker;

        /// <summary>
        /// A new prize holding both; this one is left unchanged. Troops go to the bunker only when
        /// both prizes send them there.
        /// </summary>
        public UserPrize Merge(UserPrize other)
        {
            // The collections are copied rather than shared, so the AddRange calls and dictionary
            // writes below change only the result and never this prize.
            var result = new UserPrize
            {
                Experience = Experience,
                SkillPoints = SkillPoints,
                VipPoints = VipPoints,
                ConstructionBlocks = ConstructionBlocks,
                MoveTroopsBonusToBunker = MoveTroopsBonusToBunker,
                ArtifactTypes = ArtifactTypes == null ? null : new List<int>(ArtifactTypes),
                DrawingParts = DrawingParts == null ? null : new List<DrawingPart>(DrawingParts),
                BlackMarketItems = BlackMarketItems == null ? null : new Dictionary<int, int>(BlackMarketItems),
            };
            if (Resources != null)
                result.Resources = Resources.Clone();
            // Troops are copied by adding them into a fresh Troops, so the result and this prize
            // do not share one troop object.
            if (Troops != null)
            {
                result.Troops = new Troops.Troops();
                result.Troops.AddTroops(Troops);
            }
            // With no other prize, the result is just a copy of this one, and the bunker flag
            // keeps this prize's value.
            if (other == null) return result;

            result.Experience += other.Experience;
            result.SkillPoints += other.SkillPoints;
            result.VipPoints += other.VipPoints;
            result.ConstructionBlocks += other.ConstructionBlocks;
            // Both flags must be set for the result to send troops to the bunker; a single false
            // flag turns it off.
            result.MoveTroopsBonusToBunker = MoveTroopsBonusToBunker && other.MoveTroopsBonusToBunker;

            // When this prize had no resources, a fresh Resources is started, so the other prize's
            // resources are still added.
            if (other.Resources != null)
                result.Resources = (result.Resources ?? new Resources()).Add(other.Resources);
            if (other.Troops != null)
            {
                if (result.Troops == null) result.Troops = new Troops.Troops();
                result.Troops.AddTroops(other.Troops);
            }
            if (other.ArtifactTypes != null)
                (result.ArtifactTypes ?? (result.ArtifactTypes = new List<int>())).AddRange(other.ArtifactTypes);
            if (other.DrawingParts != null)
                (result.DrawingParts ?? (result.DrawingParts = new List<DrawingPart>())).AddRange(other.DrawingParts);
            if (other.BlackMarketItems != null)
            {
                if (result.BlackMarketItems == null) result.BlackMarketItems = new Dictionary<int, int>();
                foreach (var pair in other.BlackMarketItems)
                {
                    int count;
                    // For a key the result does not have yet, TryGetValue leaves count at 0, so
                    // the other prize's value is stored as it is.
                    result.BlackMarketItems.TryGetValue(pair.Key, out count);
                    result.BlackMarketItems[pair.Key] = count + pair.Value;
                }
            }
            return result;
        }
    }
}

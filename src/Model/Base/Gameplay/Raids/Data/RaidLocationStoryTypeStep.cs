/*
 * Static definition of one step of a raid story. It holds localized texts and voice links, the
 * attacking and defensive location types and their bonuses, and the numbers for the generated
 * location.
 */
using Assets.Model.Base.Common.Localization;

namespace Assets.Model.Base.Gameplay.Raids.Data
{
    public class RaidLocationStoryTypeStep
    {
        [Json.Json("i")]
        public int StepId;
        [Json.Json("e")]
        public int StoryId;
        [Json.Json("p")]
        public string PictureUrl;
        [Json.Json("n")]
        public LocalizedText Name;
        [Json.Json("r")]
        public LocalizedText Intro;
        [Json.Json("u")]
        public LocalizedText IntroVoiceUrl;
        [Json.Json("b")]
        public LocalizedText Outro;
        [Json.Json("c")]
        public LocalizedText OutroVoiceUrl;
        [Json.Json("d")]
        public LocalizedText Description;
        [Json.Json("a")]
        public RaidLocationTypeId RaidLocationTypeIdAttacking;
        [Json.Json("o")]
        public RaidLocationTypeId RaidLocationTypeIdDefensive;
        [Json.Json("ab")]
        public RaidLocationStoryBonus AttackingLocationBonus;
        [Json.Json("db")]
        public RaidLocationStoryBonus DefensiveLocationBonus;
        [Json.Json("v")]
        public int RaidLocationLevel;
        /// <summary>
        /// RaidWrapper.GetCurrentStory offers a step only once MaxWonLevel + 1 reaches this value.
        /// </summary>
        [Json.Json("l")]
        public int StartLevel;
        [Json.Json("lb")]
        public int? StartLevelB;
        [Json.Json("h")]
        public int Strength;
    }
}

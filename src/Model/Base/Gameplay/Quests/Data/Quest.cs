/*
 * Serialised quest definition: identity and category, texts and media links, fixed and selectable
 * bonuses, tournament scoring and reward scales, deposit discounts, gift box pictures and daily
 * quest attributes. It holds data only. Nullable fields such as HideOnClient and the daily quest
 * fields may be absent from a quest.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.Localization;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
    public class Quest
    {
        [JsonAttribute("l")]
        public int Id;

        [JsonAttribute("i")]
        public int PrototypeId;

        [JsonAttribute("c")]
        public QuestCategoryId CategoryId;

        [JsonAttribute("a")]
        public int Weight;

        [JsonAttribute("hc")]
        public QuestPlatformId? HideOnClient;

        [JsonAttribute("u")]
        public string IconUrl;

        [JsonAttribute("p")]
        public string PictureUrl;

        [JsonAttribute("ium")]
        public string IconUrlMobile;

        [JsonAttribute("h")]
        public string NewWindowUrl;

        [JsonAttribute("n")]
        public LocalizedText Name;

        [JsonAttribute("t")]
        public LocalizedText Text;

        [JsonAttribute("s")]
        public LocalizedText[] TextSteps;

        [JsonAttribute("r")]
        public LocalizedText IntroText;

        [JsonAttribute("v")]
        public LocalizedText IntroVoiceUrl;

        [JsonAttribute("o")]
        public LocalizedText OutroText;

        [JsonAttribute("w")]
        public LocalizedText OutroVoiceUrl;

        [JsonAttribute("g")]
        public LocalizedText OutroText2;

        [JsonAttribute("e")]
        public LocalizedText OutroVoiceUrl2;

        /// <summary>
        /// Fixed bonuses. The selectable slots below hold the bonuses that can be chosen, whose ids
        /// are sent with CloseQuestCmd.
        /// </summary>
        [JsonAttribute("b")]
        public QuestBonuses Bonuses;

        [JsonAttribute("sb")]
        public List<SelectableBonusSlot> SelectableBonuses;

        /// <summary>
        /// Maps tournament points to a bonus coefficient.
        /// </summary>
        [JsonAttribute("bcp")] 
        public Scale<long, double> TournamentPointsToBonusCoeff;

        [JsonAttribute("apc")]
        public List<AllianceCoeffScale> TournamentAlliancePointsToBonusCoeff;

        /// <summary>
        /// These four lists hold BonusScale tables that map user or alliance points or ratings to
        /// bonus lists. BonusScale.ScaleBonuses can produce scaled copies of them.
        /// </summary>
        [JsonAttribute("ubs")]
        public List<BonusScale> TournamentUserPointsBonuses;

        [JsonAttribute("lrb")]
        public List<BonusScale> TournamentUserRatingToBonuses;

        [JsonAttribute("abs")]
        public List<BonusScale> TournamentAlliancePointsBonuses;

        [JsonAttribute("arb")]
        public List<BonusScale> TournamentAllianceRatingBonuses;

        [JsonAttribute("at")]
        public bool TournamentForAlliances;

        [JsonAttribute("up")]
        public int UserRequiredPoints;

        [JsonAttribute("sw")]
        public List<TournamentStatisticsItem> StatisticsWeights;

        [JsonAttribute("al")]
        public int[] TournamentAlliancesPerLeague;

        [JsonAttribute("ti")]
        public int TournamentColorIndex;

        [JsonAttribute("tc")]
        public TournamentComplexity TournamentComplexity;

        [JsonAttribute("d")]
        public List<QuestDepositDiscount> DepositDiscounts;

        [JsonAttribute("bp")]
        public double BonusPercents;

        [JsonAttribute("pt")]
        public QuestGiftBoxData TitaniteBoxPicture;

        [JsonAttribute("pu")]
        public QuestGiftBoxData UraniumBoxPicture;

        [JsonAttribute("pm")]
        public QuestGiftBoxData MoneyBoxPicture;

        [JsonAttribute("pb")]
        public string BoxesBonusPicture;

        [JsonAttribute("pp")]
        public string ProgressBarPicture;

        [JsonAttribute("gn")]
        public LocalizedText GlobalMissionBonusName;

        [JsonAttribute("gd")]
        public LocalizedText GlobalMissionBonusDescription;

        [JsonAttribute("gu")]
        public string GlobalMissionBonusIconUrl;

        /// <summary>
        /// These three fields are nullable, so a quest may leave them out.
        /// </summary>
        [JsonAttribute("dt")]
        public int? DailyQuestTypeId;

        [JsonAttribute("dk")]
        public DailyQuestKind? DailyQuestKind;

        [JsonAttribute("dr")]
        public DailyQuestRareness? DailyQuestRareness;
    }
}

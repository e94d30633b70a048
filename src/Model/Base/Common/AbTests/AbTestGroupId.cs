/*
 * Identifiers of A/B test groups, each pinned to an explicit integer, so reordering members never
 * changes a value; 1 and 14 are unassigned.
 */
namespace Assets.Model.Base.Common.AbTests
{
    public enum AbTestGroupId
    {
        BlackMarket2 = 0,
        Bank1 = 2,
        AnimationPreview = 3,
        FastFirstRaidLocation = 4,
        MobileNewWizard = 5,
        MobileShowHints = 6,
        MiddleMapMode = 7,
        NeedChooseAvatar = 8,
        EarlyStoryRaidLocations = 9,
        FirstDepositOn15Level = 10,
        AllianceAcademyGroupA = 11,
        FreeSmallBoost = 12,
        DifferentMostPopularPack = 13,
        /// <summary>
        /// Value 14 is skipped between these two members.
        /// </summary>
        ReturnedPlayer = 15,
        NewWizardBonusPolicy = 16,
        AutohideTroops = 17,
        BigResurrectionPercent = 18,
        Trailer = 19,
        AdditionalConstructionWorker = 20,
        ShowAnimatedBattleAlways = 21
    }
}

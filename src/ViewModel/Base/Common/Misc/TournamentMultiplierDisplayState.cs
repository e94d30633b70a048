/*
 * Lists display states for a tournament multiplier, based on alliance status and on whether a
 * reward, a multiplier or both are missing. Unlike most enums here, None is last with value 9,
 * while 0 is NotInAlliance.
 */
namespace Assets.ViewModel.Base.Common.Misc {
    //#######################################################################
    public enum TournamentMultiplierDisplayState {
        NotInAlliance = 0,
        TrialPeriod,
        IsActiveAllianceMemberWithMultiplier,
        IsActiveAllianceMemberWithReward,
        NoReward,
        NoMultiplier,
        NoRewardAndMultiplier,
        PersonalBonuses,
        FirstJoinedAllianceAfterStart,
        None
    }


    //#######################################################################
}

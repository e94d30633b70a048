using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Quests.Data;

namespace Assets.Model.Base.Gameplay.Messages.Data
{
    /// <summary>
    /// The result of a finished tournament, carried by a tournament report: alliance figures when
    /// an alliance bonus applies, the user's own otherwise.
    /// </summary>
    public class TournamentMessageInfo
    {
        [Json("n")] public string Name;
        [Json("s")] public DateTime TournamentStartDate;
        [Json("e")] public DateTime TournamentEndDate;
        [Json("j")] public DateTime? TrialFinishExpectedDate;
        [Json("ap")] public bool HasAlliancePointsBonus;
        [Json("ar")] public bool HasAllianceRatingBonus;
        [Json("at")] public TournamentAllianceMessageSubType AllianceMessageSubType;
        [Json("ut")] public TournamentUserMessageSubType UserMessageSubType;
        [Json("au")] public double AllianceUserPointsGathered;
        [Json("ag")] public long AlliancePointsGathered;
        [Json("up")] public List<TournamentStatisticsItem> UserPointsGathered;
    }
}

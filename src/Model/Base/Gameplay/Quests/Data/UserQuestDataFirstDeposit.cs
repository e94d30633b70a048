/*
 * First-deposit quest bookkeeping as plain JSON data: completed quest ids, three optional
 * timestamps that stay null when absent, and int counters for the group, the last prototype and
 * the deposit count. It has no behavior; UserQuestData swaps it whole on update and hashes it with
 * GetHashCode.
 */
using System;
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
    #region UserQuestDataFirstDeposit

    public class UserQuestDataFirstDeposit
    {
        [JsonAttribute("c")]
        public List<int> CompletedQuestIds;

        [JsonAttribute("d")]
        public DateTime? NextAggressiveDepositQuestTime;

        [JsonAttribute("f")]
        public DateTime? FirstQuestGivenInGroup1Time;

        [JsonAttribute("s")]
        public DateTime? FirstQuestGivenInGroup2Time;

        [JsonAttribute("g")]
        public int LastGroupId;

        [JsonAttribute("l")]
        public int LastGivenPrototypeId;

        [JsonAttribute("n")]
        public int CurrentDepositCount;
    }

    #endregion
}

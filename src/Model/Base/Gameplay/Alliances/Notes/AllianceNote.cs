using System;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Misc;

namespace Assets.Model.Base.Gameplay.Alliances.Notes
{
    /// <summary>
    /// Short public facts about an alliance, as the note stores keep them; SegmentId routes
    /// requests about the alliance.
    /// </summary>
    public class AllianceNote : INote<long>
    {
        [JsonAttribute("i")]
        public long Id { get; set; }

        [JsonAttribute("n")]
        public string Name { get; set; }

        [JsonAttribute("s")]
        public string ShortName { get; set; }

        [JsonAttribute("f")]
        public string Logo { get; set; }

        [JsonAttribute("m")]
        public int MembersCount { get; set; }

        [JsonAttribute("l")]
        public int? RequiredMemberLevel { get; set; }

        [JsonAttribute("g")]
        public int SegmentId { get; set; }

        [JsonAttribute("a")]
        public AllianceAcademyData AcademyData { get; set; }

        [JsonAttribute("o")]
        public long OwnerUserId { get; set; }

        /// <summary>
        /// Set while the alliance is being deleted.
        /// </summary>
        [JsonAttribute("d")]
        public DateTime? DeletionTime { get; set; }

        [JsonAttribute("c")]
        public int[] CompletedAchievementLevels { get; set; }
    }
}

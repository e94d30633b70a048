/*
 * Requests a page of alliances that suit a user level and language, starting at fromPosition and
 * asking for count entries. The server returns search rows alongside full alliance notes. OnOk
 * merges only the notes into AppModel.AllianceNotes and skips a null result.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class FindAppropriateAlliancesCmd : GameCmd<FindAppropriateAlliancesCmd.Input, FindAppropriateAlliancesCmd.Output>
    {
        public FindAppropriateAlliancesCmd(int userLevel, Language language, int fromPosition, int count)
        {
            Init("Alliance.FindAppropriateAlliances", new Input { UserLevel = userLevel, AllianceLanguage = language, FromPosition = fromPosition, Count = count });
        }

        protected override void OnOk(Output result)
        {
            // The search items themselves are not cached here; they stay in the response for the
            // caller.
            if (result != null)
            {
                AppModel.AllianceNotes.Update(result.AllianceNotes);
            }
        }

        public class Input
        {
            [Json("l")]
            public int UserLevel;

            [Json("a")]
            public Language AllianceLanguage;

            [Json("f")]
            public int FromPosition;

            [Json("c")]
            public int Count;
        }

        public class Output
        {
            [Json("a")]
            public List<AllianceSearchItem> AllianceSearchItems;

            [Json("n")]
            public List<AllianceNote> AllianceNotes;
        }

        /// <summary>
        /// One search row with the membership and academy figures shown for an alliance. The notes
        /// for the same alliances arrive separately in Output.AllianceNotes.
        /// </summary>
        public class AllianceSearchItem
        {
            [Json("i")]
            public long AllianceId;

            [Json("s")]
            public int SegmentId;

            [Json("f")]
            public int VacanciesCount;

            [Json("n")]
            public bool NewMembersEnabled;

            [Json("e")]
            public bool AcademyEnabled;

            [Json("v")]
            public int AcademyVacanciesCount;

            [Json("l")]
            public int AcademyMinUserLevel;

            [Json("a")]
            public Language Language;

            [Json("r")]
            public int RatingPosition;

            [Json("p")]
            public string LeaderPictureUrl;

            [Json("g")]
            public int RequiredMemberLevel;
        }
    }
}

/*
 * Constants for first-deposit quest prototypes. MinPrototypeId matches the lower bound of the
 * 60000–69999 range that UserQuestData uses. The seventeen aggressive ids run consecutively from
 * 61500 to 61516, all inside that range, so states with these prototypes trigger the
 * aggressive-state notifications there.
 */
using Assets.Model.Base.Gameplay.Quests.Data;

namespace Assets.Model.Base.Gameplay.Quests
{
    #region FirstDepositeQuestId

    public class FirstDepositeQuestId
    {
        /// <summary>
        /// UserQuestData keeps its own copy of this bound, so the two values have to change
        /// together.
        /// </summary>
        public const int MinPrototypeId = 60000;
        public const int AggressiveQuest1PrototypeId = 61500;
        public const int AggressiveQuest2PrototypeId = 61501;
        public const int AggressiveQuest3PrototypeId = 61502;
        public const int AggressiveQuest4PrototypeId = 61503;
        public const int AggressiveQuest5PrototypeId = 61504;
        public const int AggressiveQuest6PrototypeId = 61505;
        public const int AggressiveQuest7PrototypeId = 61506;
        public const int AggressiveQuest8PrototypeId = 61507;
        public const int AggressiveQuest9PrototypeId = 61508;
        public const int AggressiveQuest10PrototypeId = 61509;
        public const int AggressiveQuest11PrototypeId = 61510;
        public const int AggressiveQuest12PrototypeId = 61511;
        public const int AggressiveQuest13PrototypeId = 61512;
        public const int AggressiveQuest14PrototypeId = 61513;
        public const int AggressiveQuest15PrototypeId = 61514;
        public const int AggressiveQuest16PrototypeId = 61515;
        public const int AggressiveQuest17PrototypeId = 61516;
    }

    #endregion
}

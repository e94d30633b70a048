/*
 * Unserialized holder pairing a QuestBonuses value with a long difference.
 */
namespace Assets.Model.Base.Gameplay.Quests.Data
{
    public class VirtualBonus
    {
        public long DiffToNearestBonus;
        public QuestBonuses NearestBonus;
    }
}

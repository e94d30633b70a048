/*
 * Maps an achievement id to a sprite name for this event. Ids 160005 and 160007 get the
 * GoldLocation icon, the raid ids get RaidAttack and ids 70001 to 70010 get AllResources, each
 * looked up in the inherited SpriteNames list. Other ids get a per-id sprite name.
 */
using System.Globalization;

namespace Assets.Views.NGUI.Controls.Bindings
{
    /// <summary>
    /// Биндинг иконок заданий СС для Норда
    /// Добавлены нужные иконки для ачивок добычи для Норда
    /// </summary>
    [UnityEngine.AddComponentMenu("Braredex/Bindings/Nords Global Event Achievement Quest Icon Binding")]
    public class NordsGlobalEventAchievementIconBinding : AchievementIconBinding
    {
        public NordsGlobalEventAchievementIconBinding()
        {
        }

        protected override string GetSpriteName(int id)
        {
            AchievementIconBinding.AchievementIcons? achievementIcon = null;
            // These two ids lie outside the raid range, so no later check overrides this choice.
            if (id == 160005 || id == 160007)
            {
                achievementIcon = new AchievementIconBinding.AchievementIcons?(AchievementIconBinding.AchievementIcons.GoldLocation);
            }
            // The raid range covers ids 160000 to 160003.
            if (id >= 160000 && id <= 160003 || id == 160008)
            {
                achievementIcon = new AchievementIconBinding.AchievementIcons?(AchievementIconBinding.AchievementIcons.RaidAttack);
            }
            if (id >= 70001 && id <= 70010)
            {
                achievementIcon = new AchievementIconBinding.AchievementIcons?(AchievementIconBinding.AchievementIcons.AllResources);
            }
            if (!achievementIcon.HasValue)
            {
                // An id in no group, such as 160004, becomes "q_160004".
                return string.Format("q_{0}", id.ToString(CultureInfo.InvariantCulture));
            }
            int achievementIconKey = (int)achievementIcon.Value;
            // The enum value indexes SpriteNames. If the list does not reach that index, the
            // per-id name is used instead.
            return achievementIconKey >= 0 && achievementIconKey < SpriteNames.Count
                ? SpriteNames[achievementIconKey]
                : string.Format("q_{0}", id.ToString(CultureInfo.InvariantCulture));
        }
    }
}

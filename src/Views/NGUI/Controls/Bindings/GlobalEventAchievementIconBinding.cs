/*
 * Maps an achievement id to a sprite name. Certain id groups share the RaidAttack or AllResources
 * icon, which is looked up in the inherited SpriteNames list. Every other id gets a sprite named
 * after the id itself.
 */
using System.Globalization;

namespace Assets.Views.NGUI.Controls.Bindings
{
    /// <summary>
    /// Биндинг иконок подарка за СС.
    /// Переопределенный вариант, не заменяем цветные версии неактивных подарков
    /// </summary>
	[UnityEngine.AddComponentMenu("Braredex/Bindings/Global Event Achievement Quest Icon Binding")]
	public class GlobalEventAchievementIconBinding : AchievementIconBinding
	{
		public GlobalEventAchievementIconBinding() {
		}

		protected override string GetSpriteName(int id) {
			AchievementIconBinding.AchievementIcons? achievementIcon = null;
			// The first range covers ids 160000 to 160003; the second clause matches 160005, 160007
			// and 160008.
			if (id >= 160000 && id <= 160003 || ((id == 160005 || id >= 160007) && id <= 160008)) {
				achievementIcon = new AchievementIconBinding.AchievementIcons?(AchievementIconBinding.AchievementIcons.RaidAttack);
			}

			// This range does not overlap the raid ids, so the order of the two checks does not
			// change the result.
			if (id >= 70001 && id <= 70010) {
				achievementIcon = new AchievementIconBinding.AchievementIcons?(AchievementIconBinding.AchievementIcons.AllResources);
			}

			if (!achievementIcon.HasValue) {
				// Ids outside both groups get their own sprite, so 70011 becomes "q_70011".
				// Invariant culture keeps the digits free of locale formatting.
				return string.Format("q_{0}", id.ToString(CultureInfo.InvariantCulture));
			} else {
				int achievementIconKey = (int)achievementIcon.Value;
				// The enum value is used as an index into SpriteNames. When the list is too short
				// for it, the per-id name is used instead.
				return achievementIconKey >= 0 && achievementIconKey < SpriteNames.Count
					? SpriteNames[achievementIconKey]
					: string.Format("q_{0}", id.ToString(CultureInfo.InvariantCulture));
			}
		}
	}
}

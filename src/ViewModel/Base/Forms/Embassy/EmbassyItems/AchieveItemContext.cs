/*
 * Backs one alliance achievement badge: it shows the achievement's type and level, shows whether
 * the player has a bonus to claim, and opens the achievement popup when clicked. One Set overload
 * works from live alliance data and the current user, the other from a type, level and alliance
 * id, taking the value from static data. A null _params means no alliance is known, and a click
 * then shows a message instead of the popup.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.Embassy.EmbassyItems
{
	public class AchieveItemContext : SimpleContext
	{
		public readonly BoolProperty HasUserBonus = new BoolProperty();
		public readonly IntProperty Level = new IntProperty();
		public readonly IntProperty TypeId = new IntProperty();

		private AllianceAchievementPopupContext.State _params;

		public void Set(UserReadContext user, AllianceAchievement achievement, long allianceId)
		{
			_params = new AllianceAchievementPopupContext.State
			{
				AllianceId = allianceId,
				AchievementTypeId = achievement.TypeId,
				Level = achievement.Level,
				Value = achievement.Value
			};
			Level.Set(_params.Level);
			TypeId.Set((int)achievement.TypeId);
			var userData = user.Stats.AllianceAchievements.FirstOrDefault(a => a.TypeId == achievement.TypeId);
			var isInOurAlliance = user.Alliance.HasAlliance && user.Alliance.Id == allianceId;

			// Without stats for this type, or when the alliance shown is not the player's, no
			// bonus can be taken and no apply callback is attached.
			if (userData == null || !isInOurAlliance)
			{
				_params.UserCanTakeBonus = false;
				HasUserBonus.Set(false);
				return;
			}

			// Leaders may always take the bonus, while other members may take it only when they
			// are not on trial.
			_params.UserCanTakeBonus = user.Alliance.UserRankId == AllianceMemberRankId.Leader
				|| !user.Alliance.UserIsTrial;
			HasUserBonus.Set(_params.UserCanTakeBonus
				&& userData.TypeId == achievement.TypeId
				&& AllianceAchievementHelper.GetActiveBonus(user, achievement.TypeId) != null);
			// The popup calls this after applying a bonus, which hides the badge's bonus marker.
			_params.ApplyBonusCallback = OnApplyBonus;
		}

		public void Set(AllianceAchievementTypeId typeId, int level, long? allianceId)
		{
			HasUserBonus.Set(false);
			Level.Set(level);
			TypeId.Set((int)typeId);
			// A missing or zero alliance id clears _params, so OnCliCk shows the "has left"
			// message.
			if (!allianceId.HasValue || allianceId == 0)
			{
				_params = null;
				return;
			}
			var types = StaticData.Current.AllianceData.AchievementTypes;
			long value = 0;
			foreach (var type in types)
			{
				if (type.TypeId != typeId)
				{
					continue;
				}
				// Levels are 1-based: level 1 reads LevelInfos[0]. If no type matches, the value
				// stays 0.
				value = type.LevelInfos[level - 1].Value;
				break;
			}
			var achievement = new AllianceAchievement
			{
				TypeId = typeId,
				Level = level,
				Value = value
			};
			_params = new AllianceAchievementPopupContext.State
			{
				AllianceId = allianceId.Value,
				AchievementTypeId = typeId,
				Level = achievement.Level,
				Value = achievement.Value
			};
		}

		public void OnCliCk()
		{
			if (_params == null)
			{
				AppViewModel.Dialogs.OpenMessageBox(Model.Base.Common.Localization.Localizer.Instance.Localize("popups-allianceAchievementItem-hasLeftFromThisAlliance"), DialogResult.Ok, false);
				return;
			}
			AppViewModel.Popups.Open(PopupType.AllianceAchievementPopup, _params);
		}

		private void OnApplyBonus()
		{
			HasUserBonus.Set(false);
		}
	}
}

using System.Linq;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Alliances;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    /// <summary>
    /// Claims an alliance achievement bonus. The client checks that the achievement exists, that
    /// the user is in an alliance, and that the trial period has passed.
    /// </summary>
    public class AllianceAchievementApplyBonusCmd : UserEditCmd<AllianceAchievementTypeId, Void>
    {
        public AllianceAchievementApplyBonusCmd(AllianceAchievementTypeId typeId)
        {
            EventCategory = EventCategory.Alliance;
            Init("AllianceAchievement.ApplyBonus", typeId);
        }

        protected override void Validate(UserReadContext user, AllianceAchievementTypeId input)
        {
            // This null check must come first, because the lookup below would fail on a null list.
            if(user.Stats.AllianceAchievements == null)
            {
                throw new ClientLogicException(ErrorCode.Alliance_CannotTakeAchievementBonus,
                    "AllianceAchievementsExtended is null");
            }

			var achievement = user.Stats.AllianceAchievements
				.FirstOrDefault(a => a.TypeId == input);

            if(achievement == null || !user.Alliance.UserInAlliance)
            {
                throw new ClientLogicException(ErrorCode.Alliance_CannotTakeAchievementBonus,
                    "Cannot get bonus");
            }

            if(user.Alliance.UserIsTrial)
            {
                throw new ClientLogicException(ErrorCode.Alliance_UserShouldPassTrialPeriod, 
                    "User should be in alliance for more then X days");
            }
        }

        /// <summary>
        /// The notification is shown the same way whether the result is applied in part or after a
        /// full refresh.
        /// </summary>
        protected override void Edit(UserEditContext user, AllianceAchievementTypeId input, Void output)
        {
            Notify(user, input);
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, AllianceAchievementTypeId input, Void output)
        {
            Notify(user, input);
        }

        private void Notify(UserEditContext user, AllianceAchievementTypeId typeId)
        {
            user.Notifications.AllianceAchievementBonusReceived(typeId);
        }
    }
}

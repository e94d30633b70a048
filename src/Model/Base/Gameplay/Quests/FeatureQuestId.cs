/*
 * Named int constants for particular quests and prototypes; being const, their values are compiled
 * into every caller, so changing one needs those callers rebuilt.
 */
using Assets.Model.Base.Gameplay.Quests.Data;

namespace Assets.Model.Base.Gameplay.Quests
{
    #region FeatureQuestId

    public class FeatureQuestId
    {
        public const int BindAccount = 70759;
        public const int ViralityAchievement = 70756;
        public const int FbInviteFriendPrototypeId = 70502;
        public const int EnterMobileVersionPrototypeId = 80393;
        public const int EnterWebVersionPrototypeId = 80394;
    }

    #endregion
}

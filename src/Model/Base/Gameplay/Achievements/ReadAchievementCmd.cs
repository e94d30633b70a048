/*
 * Server command "ReadAchievement" that sends an achievement type and level and has no output.
 * After a full user refresh it queues the achievements-changed stats event and passes the type id
 * to the user's virality reward notification.
 */
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Network.GameServer;
using Json;
using JetBrains.Annotations;

namespace Assets.Model.Base.Gameplay.Achievements
{
    public class ReadAchievementCmd : UserEditCmd<ReadAchievementCmd.Input, Void>
    {
        public class Input
        {
            [JsonAttribute("i")]
            public AchievementTypeId TypeId;
            [JsonAttribute("l")]
            public int Level;
        }

        public ReadAchievementCmd(AchievementTypeId typeId, int level)
        {
            // Init receives the command name and the input, whose fields map to JSON keys i and l.
            Init("ReadAchievement", new Input
                                    {
                                        TypeId = typeId,
                                        Level = level
                                    });
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Void output)
        {
            user.Stats.OnAchievementsChanged.Enqueue();
            user.Notifications.ViralityRewardReceived(input.TypeId);
        }
    }
}

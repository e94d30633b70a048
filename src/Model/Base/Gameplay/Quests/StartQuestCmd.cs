/*
 * Builds the StartQuest server command for one quest id. While constructing it, the command
 * schedules a local notification if the quest's first completion is a daily one. The notification
 * time is the user's normalization time plus DurationMinutes, so 90 minutes from 12:00 gives
 * 13:30. Scheduling happens in the constructor, before the command is executed.
 */
using System;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Quests
{
    public class StartQuestCmd : UserEditCmd<StartQuestCmd.Input, Assets.Model.Base.Network.GameServer.Void>
    {
        public StartQuestCmd(int questId)
        {
            EventCategory = EventCategory.Quests;

            Init("StartQuest", new Input { QuestId = questId });

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var questState = user.Quests.GetStateById(questId);
                if (questState != null && questState.Completions != null && questState.Completions.Count > 0 && questState.Completions[0].Daily != null)
                {
                    TimeSpan duration = TimeSpan.FromMinutes(questState.Completions[0].Daily.DurationMinutes);
                    AppModel.LocalNotifications.ScheduleDailyQuest(questState.QuestId, user.Normalization.Time.Add(duration));
                }
            }
        }

        public class Input
        {
            /// <summary>
            /// The quest id is serialized under the JSON name "i".
            /// </summary>
            [JsonAttribute("i")]
            public int QuestId;
        }
    };
}

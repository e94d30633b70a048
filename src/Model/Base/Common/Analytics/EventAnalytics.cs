/*
 * Extension that turns a game command into a Google Analytics event with the command's category
 * and class name. The send itself is handed to AppModel.MainThread through DispatchOrEnqueue.
 */
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Common.Analytics {
    public static class EventAnalytics
    {
        /// <summary>
        /// Logs a game command as an analytics event named after its class; commands of category
        /// None are skipped.
        /// </summary>
        public static void LogEvent(this AnalyticsManager manager, IGameCmd cmd) {
            if(cmd.Category == EventCategory.None) {
                return;
            }

            string category = cmd.Category.ToString();
            string action = cmd.GetType().Name;
            string label = string.Empty;
            long value = 0L;

            // Only CloseQuestCmd adds detail: a fixed placeholder label, with the quest id as the
            // value. All other commands send an empty label and 0.
            if(cmd is CloseQuestCmd) {
                var completeCloseQuestCmd = cmd as CloseQuestCmd;
                label = "<quest id>";
                value = completeCloseQuestCmd.Request.Value.QuestId;
            }

            AppModel.MainThread.DispatchOrEnqueue(
                "EventAnalytics.LogEvent",
                () => manager.LogEvent(category, action, label, value)
            );
        }
    }
}

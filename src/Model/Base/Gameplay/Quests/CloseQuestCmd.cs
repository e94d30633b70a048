/*
 * Closes quests and sends the result to the game server. CloseQuestCmd closes one quest and raises
 * the award notification on a full user refresh. CloseQuestContext groups quests into one
 * CloseQuestsCmd and sends the group 10 seconds after the last quest was added. CloseQuestsCmd
 * applies each close to the local user at once, or queues it until the command has executed. It
 * records what it needs to undo the close and only sends its input once it has both executed and
 * been flushed.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Quests
{
    public class CloseQuestCmd : UserEditCmd<CloseQuestCmd.Input, Void>
    {
        private UserRef<Data.QuestState> _stateRef;
        private readonly List<int> _selectedBonuses;

        /// <summary>
        /// Reads the quest id through a read context while the command is built, so the quest state
        /// must still be reachable then.
        /// </summary>
        public CloseQuestCmd(UserRef<Data.QuestState> stateRef, List<int> selectableBonusesIds = null)
        {
            _stateRef = stateRef;
            _selectedBonuses = selectableBonusesIds;
            EventCategory = EventCategory.Quests;
            using (var user = AppModel.ReadUserOrUseCurrent())
                Init("CloseQuest", new Input { QuestId = stateRef.Get(user).QuestId, SelectableBonusesIds = selectableBonusesIds });
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Void output)
        {
            user.Notifications.QuestAwardReceived(_stateRef.Get(user), _selectedBonuses);
        }

        public class Input
        {
            [JsonAttribute("i")]
            public int QuestId;

            [JsonAttribute("b")]
            public List<int> SelectableBonusesIds;
        }
    }

    /// <summary>
    /// Groups quest closes into one batched command. The timer field is set whenever the command
    /// field is set, and both are cleared together in Flush.
    /// </summary>
    public class CloseQuestContext
    {
        private const int AutoFlushTimeoutMs = 10000;

        private CloseQuestsCmd _cmd;

        private System.Threading.Timer _timer;
        
        public CloseQuestContext() {}

        /// <summary>
        /// The first call creates and executes a new batch and starts a one-shot timer. Later calls
        /// restart that timer. For example, quests added at 0 s and 4 s are flushed at about 14 s.
        /// </summary>
        public void AddQuest(UserRef<Data.QuestState> stateRef, List<int> selectableBonusIds = null)
        {
            using (var user = AppModel.EditUserOrUseCurrent())
            {
                if (_cmd != null)
                {
                    _timer.Change(AutoFlushTimeoutMs, System.Threading.Timeout.Infinite);
                }
                else
                {            
                    var cmd = new CloseQuestsCmd();
                    // Execute runs before the first AddState. If it reaches ExecuteImpl, the
                    // command is in the Executed state and AddState applies the close at once;
                    // otherwise the close is queued.
                    cmd.Execute();
                    _cmd = cmd;
                    // A System.Threading.Timer callback runs on a thread pool thread, so Flush may
                    // be called off the caller's thread.
                    _timer = new System.Threading.Timer(o => Flush(), null, AutoFlushTimeoutMs, System.Threading.Timeout.Infinite);
                }

                _cmd.AddState(user, stateRef, selectableBonusIds);
            }
        }

        /// <summary>
        /// Does nothing while the app is inactive, and the pending batch is kept for the next
        /// AddQuest. The finally block clears both fields even if the command's Flush throws, so
        /// the next AddQuest starts a fresh batch.
        /// </summary>
        public void Flush()
        {
            if (!AppModel.IsActive)
                return;
            using (var user = AppModel.EditUserOrUseCurrent())
            {
                // Checked inside the edit scope, so a second Flush, from the timer or from a
                // caller, finds no batch and returns.
                if (_cmd == null)
                    return;
                try
                {
                    _timer.Dispose();
                    _cmd.Flush(user);
                }
                finally
                {
                    _timer = null;
                    _cmd = null;
                }
            }
        }
    }

    /// <summary>
    /// A batched close. Queued quests are replayed when the command executes, and the request goes
    /// out once both execution and Flush have happened, in either order.
    /// </summary>
    public class CloseQuestsCmd : UserEditCmd<CloseQuestsCmd.Input, Void>
    {
        #region Log
        private static readonly Dependencies.Logging.ILog Log = Dependencies.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        public class QuestToClose
        {
            [JsonAttribute("i")]
            public int QuestId;

            [JsonAttribute("b")]
            public List<int> SelectableBonusesIds;
        }

        public class Input
        {
            [JsonAttribute("q")]
            public List<QuestToClose> Quests;
        }

        /// <summary>
        /// Holds what Undo needs to put one closed quest back and take its reward away.
        /// </summary>
        private class QuestContainer
        {
            public Data.QuestState State;
            public Data.Quest Quest;
            public RewardUndoState RewardState;
        }

        private class NotProcessedContainer
        {
            public UserRef<Data.QuestState> State;
            public List<int> SelectableBonusesIds;
        }

        /// <summary>
        /// NotExecuted means neither step has happened. FlushedNotExecuted means Flush came first,
        /// so ExecuteImpl must also send. Executed means closes are applied directly and Flush
        /// sends.
        /// </summary>
        private enum DelayState
        {
            NotExecuted,
            Executed,
            FlushedNotExecuted
        }

        private readonly Input _input;
        private readonly Dictionary<int, QuestContainer> _closedQuests;
        /// <summary>
        /// Taken when the command is built and written back by Undo.
        /// </summary>
        private readonly long _lastBlackMarketId;
        private DelayState _commandDelayState;
        private readonly List<NotProcessedContainer> _notProcessedClosedQuests;

        public CloseQuestsCmd()
        {
            _input = new Input {Quests = new List<QuestToClose>()};
            Init("CloseQuests", _input);

            EventCategory = EventCategory.Quests;
            using (var user = AppModel.ReadUserOrUseCurrent())
                _lastBlackMarketId = user.BlackMarket.LastItemId;
            _closedQuests = new Dictionary<int, QuestContainer>();
            _notProcessedClosedQuests = new List<NotProcessedContainer>();
        }
        
        /// <summary>
        /// Calls after the first one find the Executed state and do nothing.
        /// </summary>
        protected override void ExecuteImpl()
        {
            if (_commandDelayState == DelayState.FlushedNotExecuted)
            {
                var user = UserEditContext.Current;
                // The state must be Executed before the replay. Otherwise AddState would queue
                // again into the list being iterated, and the foreach would throw.
                _commandDelayState = DelayState.Executed;
                foreach (var beforeExecutedAddedData in _notProcessedClosedQuests)
                    AddState(user, beforeExecutedAddedData.State, beforeExecutedAddedData.SelectableBonusesIds);
                base.ExecuteImpl();
            }
            else if (_commandDelayState == DelayState.NotExecuted)
            {
                var user = UserEditContext.Current;
                // The close is applied locally here, but sending waits for Flush.
                _commandDelayState = DelayState.Executed;
                foreach (var beforeExecutedAddedData in _notProcessedClosedQuests)
                    AddState(user, beforeExecutedAddedData.State, beforeExecutedAddedData.SelectableBonusesIds);
            }
        }

        /// <summary>
        /// Leaves the state unchanged while the app is inactive.
        /// </summary>
        public void Flush(UserEditContext user)
        {
            if (!AppModel.IsActive)
                return;
            if (_commandDelayState == DelayState.Executed)
                base.ExecuteImpl();
            else
            {
                _commandDelayState = DelayState.FlushedNotExecuted;
            }
        }

        /// <summary>
        /// A duplicate quest id is logged and ignored, so it is neither sent twice nor rewarded
        /// twice.
        /// </summary>
        public void AddState(UserEditContext user, UserRef<Data.QuestState> stateRef, List<int> selectableBonusesIds = null)
        {
            if (_commandDelayState != DelayState.Executed)
            {
                _notProcessedClosedQuests.Add(new NotProcessedContainer
                {
                    State = stateRef,
                    SelectableBonusesIds = selectableBonusesIds
                });
                return;
            }

            var state = stateRef.Get(user);
            var quest = user.Quests[state.QuestId];
            if (_closedQuests.ContainsKey(state.QuestId))
            {
                Log.WarnFormat("Quest already added [QuestId = {0}]", state.QuestId);
                return;
            } 
            _input.Quests.Add(new QuestToClose()
            {
                QuestId = state.QuestId,
                SelectableBonusesIds = selectableBonusesIds
            });
            RewardUndoState rewardState = null;
            // Only completed quests grant a reward. Otherwise rewardState stays null and Undo
            // skips RemoveReward.
            if (user.Quests.IsCompleted(state))
            {
                rewardState = user.Quests.AddReward(quest, state, selectableBonusesIds);
                user.Notifications.QuestAwardReceived(stateRef.Get(user), selectableBonusesIds);
            }
            // The state is removed whether or not a reward was granted.
            user.Quests.RemoveState(state);
            _closedQuests.Add(state.QuestId, new QuestContainer { Quest = quest, State = state, RewardState = rewardState });
        }

        /// <summary>
        /// Walks the input in reverse so the last close is undone first. Each quest in the input
        /// has a matching record, because AddState adds both together.
        /// </summary>
        protected override bool Undo(UserEditContext user, Input input)
        {
            user.BlackMarket.LastItemId = _lastBlackMarketId;
            foreach (var questToClose in Enumerable.Reverse(input.Quests))
            {
                var stateData = _closedQuests[questToClose.QuestId];
                var state = stateData.State;
                var quest = stateData.Quest;
                var rewardState = stateData.RewardState;
                user.Quests.AddState(state);
                if (rewardState != null)
                    user.Quests.RemoveReward(rewardState, quest, state, questToClose.SelectableBonusesIds);
            }
            return false;
        }
    }
}

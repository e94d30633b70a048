/*
 * Throttles quest-completion attempts before passing them to TryCompleteQuestCmd. The throttle
 * state lives in the quest's own QuestState, which is edited through a user edit context. An
 * attempt is refused if the previous one started less than five minutes ago or if the attempt
 * count passes five. Otherwise the start time is stamped and the inner command runs. Its result or
 * fault is copied into Dto or FaultDto. Every path reports one outcome, either OnOk or OnError,
 * followed by OnFinished.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Quests
{
    public class TryCompleteQuestWithCounterCmd : WrapperCmd<bool>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly QuestCompletionByClientCode _code;
        private readonly long _param;
        /// <summary>
        /// Minimum gap between two started attempts. It is measured against server time, not device
        /// time.
        /// </summary>
        private static readonly TimeSpan TimeBetweenAttempts = TimeSpan.FromMinutes(5);
        private const int MaxAttempts = 5;
        /// <summary>
        /// Not readonly, but it is only assigned in the constructor.
        /// </summary>
        private UserRef<QuestState> _questStateRef;

        public TryCompleteQuestWithCounterCmd(UserRef<QuestState> questStateRef, QuestCompletionByClientCode code, long param)
            : base("TryCompleteQuestWithCounterCmd")
        {
            _questStateRef = questStateRef;
            _code = code;
            _param = param;
        }

        public override void Execute()
        {
            Notifier.OnStarting();

            // A null reference fails at once, before any edit context is opened.
            if (_questStateRef.IsNull)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }

            using (UserEditContext user = AppModel.EditUserOrUseCurrent())
            {
                QuestState questState = _questStateRef.Get(user);
                // Example: last start 10:00, now 10:04, so 4 < 5 minutes and the call is refused
                // without counting an attempt. At 10:05 the gap is not less than five minutes, so
                // the call passes.
                if (questState.LastStartedTime != null && AppModel.ServerTime.UtcNow - questState.LastStartedTime.Value < TimeBetweenAttempts)
                {
                    Notifier.OnError();
                    Notifier.OnFinished();
                    return;
                }

                // The count rises before the limit check, so refused calls past the limit keep
                // incrementing it.
                questState.Attempts++;

                if (questState.Attempts > MaxAttempts)
                {
                    // The sixth attempt makes the count exactly MaxAttempts + 1, so the error is
                    // logged once, while the seventh and later attempts fail silently.
                    if (questState.Attempts == MaxAttempts + 1)
                    {
                        //sending report only once
                        Log.Error("Too many attempts for quest: " + questState.PrototypeId);
                    }
                    Notifier.OnError();
                    Notifier.OnFinished();
                    return;
                }

                // The stamp is written inside the edit context, before the server call, so the
                // five-minute wait applies even if that call later fails.
                questState.LastStartedTime = AppModel.ServerTime.UtcNow;
            }

            var cmd = new TryCompleteQuestCmd(_code, _param);
            cmd
                .SwitchNotifierToSyncMode()
                .IfOk(c =>
                {
                    // The cast holds because this callback is attached to the TryCompleteQuestCmd
                    // created just above.
                    var internalCmd = (TryCompleteQuestCmd) c;
                    Dto = internalCmd.Response.Value;
                    Notifier.OnOk();
                    Notifier.OnFinished();
                })
                .IfError(c =>
                {
                    FaultDto = c.Response.FaultDto;
                    Notifier.OnError();
                    Notifier.OnFinished();
                })
                .Execute();
        }
    }
}

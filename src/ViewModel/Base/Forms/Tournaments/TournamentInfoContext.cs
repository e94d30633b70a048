/*
 * Serves as the description tab of the tournament form. It keeps the quest reference given by the
 * form and subscribes to changes of that quest state. On refresh it routes the state to either the
 * completed or the in-progress child view.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    /// <summary>
    /// Информация о состоянии текущего турнира
    /// </summary>
    public class TournamentInfoContext : RefreshableContext, ITournamentTabContext
    {
        public readonly TournamentInProgressInfoContext InProgressInfo = new TournamentInProgressInfoContext();
        public readonly TournamentCompletedInfoContext CompletedInfo = new TournamentCompletedInfoContext();

        /// <summary>
        /// Holds the raw QuestStateId value, whereas CompletedInfo.TournamentStateId holds a
        /// PvpQuestState value.
        /// </summary>
        public readonly IntProperty TournamentStateId = new IntProperty();
       
        private UserRef<QuestState> _questStateRef;

        public void Set(UserReadContext user, UserRef<QuestState> questStateRef)
        {
            // Only stores the reference; the child views are filled in Refresh.
            _questStateRef = questStateRef;
        }

        protected override void Subscribe(UserReadContext user)
        {
            if(_questStateRef.IsNull)
                return;

            Subscriber.Enable(user.Quests.QuestStateChanged, _questStateRef.Get(user));
        }

        protected override void Refresh(UserReadContext user)
        {
            if(_questStateRef.IsNull)
                return;

            var questState = _questStateRef.Get(user);
            var state = questState.StateId;
            TournamentStateId.Set((int)state);
            // States other than Completed, New and InProgress update only TournamentStateId and
            // leave both child views as they were.
            switch (state)
            {
                case QuestStateId.Completed:
                    CompletedInfo.Set(user, questState);
                    break;
                case QuestStateId.New:
                case QuestStateId.InProgress:
                    InProgressInfo.Set(user, questState);
                    break;
            }
        }
    }
}

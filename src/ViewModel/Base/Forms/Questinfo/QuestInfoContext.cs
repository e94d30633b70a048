/*
 * Picks and fills the view-model for the quest the form was opened with. The form's state carries
 * a user reference to a quest state. RefreshContext resolves that reference against the given user
 * and looks up the quest by the state's QuestId. It then chooses a context kind from
 * QuestsUtils.GetQuestType, fills it and publishes it through CurrentContext. A missing or
 * unresolved quest leaves CurrentContext as it was.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
    /// <summary>
    /// Quest info form. The quest's layout is loaded by the view per quest type, and the context
    /// of that type is put in CurrentContext by RefreshContext.
    /// </summary>
    public class QuestInfoContext : FormContext<QuestInfoContext.State>
    {
        public class State
        {
            public UserRef<QuestState> QuestState;

            public State()
            {
            }

            public State(UserRef<QuestState> questState)
            {
                QuestState = questState;
            }
        }

        /// <summary>
        /// Holds null until RefreshContext builds a context for the first time.
        /// </summary>
        public readonly VariableContext<QuestBaseContext> CurrentContext = new VariableContext<QuestBaseContext>(null);

        /// <summary>
        /// Builds the context for the quest's type; with no quest the current one stays.
        /// </summary>
        public void RefreshContext(UserReadContext user)
        {
            CheckEmptyState();
            if (CurrentState.QuestState.IsNull)
                return;

            var questRef = CurrentState.QuestState;
            var questState = questRef.Get(user);
            if (questState == null)
                return;

            var quest = user.Quests[questState.QuestId];
            QuestBaseContext context;

            switch (QuestsUtils.GetQuestType(questState.Completions, quest))
            {
                case QuestsUtils.QuestType.ConstractionBuildings:
                    var building = new BuildingQuestContext();
                    // Only building quests are given the user and the scene object the
                    // construction quest requires. Technology and troops quests are set from the
                    // reference and quest alone, with false as the last BaseSet argument.
                    building.Set(user, RequiredSceneObjectHelper.GetConstructionQuestSceneObject(user, questState), questRef, quest);
                    context = building;
                    break;
                case QuestsUtils.QuestType.ConstractionTechnologies:
                    context = new TechnologyQuestContext();
                    context.BaseSet(questRef, quest, false);
                    break;
                case QuestsUtils.QuestType.ConstractionTroops:
                    context = new TroopsQuestContext();
                    context.BaseSet(questRef, quest, false);
                    break;
                case QuestsUtils.QuestType.RaidAndSimpleLocations:
                    var locations = new LocationsQuestContext();
                    // Reads the raid location level from the first completion, so this branch
                    // expects the quest state to have at least one completion.
                    locations.Set(user, questState.Completions[0].RaidLocation.MaxDemandedWonLocationLevel, questRef, quest);
                    context = locations;
                    break;
                default:
                    // Every other quest type is shown as an achievement, the only branch that
                    // passes true to BaseSet.
                    context = new AchievementQuestContext();
                    context.BaseSet(questRef, quest, true);
                    break;
            }

            CurrentContext.SetValue(context);
        }
    }
}

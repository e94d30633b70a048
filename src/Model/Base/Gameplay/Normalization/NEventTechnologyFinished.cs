/*
 * Completes a technology research level through the base construction step. It then awards
 * experience and stats, and sends a message and a notification unless the finish was instant.
 * Finally it updates global events and quests, recomputes acceleration and refreshes the buying
 * state.
 */
using System;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Quests.Completions;

namespace Assets.Model.Base.Gameplay.Normalization
{
    public class NEventTechnologyFinished : NEventConstruction
    {
        private readonly SceneObject _technology;

        public NEventTechnologyFinished(SceneObject technology, DateTime finishTime) : base(technology, finishTime)
        {
            _technology = technology;
        }

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            base.PostProcess(user, fromTime);
            // Unlike buildings, technologies always receive experience and stats, with no
            // exclusion check.
            user.Experience.AddPointsForObject(_technology);
            user.Stats.ObjectFinished(_technology);

            if (_technology.ConstructionInfo.InstantFinish)
            {
                _technology.ConstructionInfo.InstantFinish = false;
            }
            else
            {
                // The message is stamped with fromTime, the previous normalization time, while the
                // notification uses this event's Time.
                user.Messages.TechnologyResearched(_technology.TypeId, _technology.Level, fromTime);
                user.Notifications.TechnologyResearchCompleted(_technology, Time);
            }

            user.GlobalEvents.TechnologyFinished(_technology);
            QuestCompletionByTechnology.TryComplete(user, _technology.TypeId, _technology.Level);
        
            // Uses this event's Time, not fromTime, the previous normalization time, like the
            // building and skill events.
            user.ConstructionData.UpdateAcceleration(user, Time);
            user.Technologies.OnChanged.Enqueue(_technology);
            user.Buying.Update(true, true);
        }
    }
}

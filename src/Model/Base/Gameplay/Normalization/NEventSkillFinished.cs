/*
 * Completes a skill's research. It raises the level, clears the construction times and queues the
 * level-changed and finished events. It then applies effect-specific follow-ups and sends a
 * notification and the skill-changed event. Unlike NEventConstruction, level-changed is queued
 * before finished.
 */
using System;
using Assets.Model.Base.Gameplay.Skills;

namespace Assets.Model.Base.Gameplay.Normalization
{
    public class NEventSkillFinished : NEvent
    {
        private readonly Skill _skill;

        public NEventSkillFinished(Skill skill, DateTime time) : base(time)
        {
            _skill = skill;
        }

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            _skill.ConstructionInfo.Level++;

            _skill.ConstructionInfo.ConstructionStartTime = null;
            _skill.ConstructionInfo.ConstructionFinishTime = null;

            _skill.ConstructionInfo.Constructable.OnLevelChanged.Enqueue();
            _skill.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();

            var effectType = _skill.SkillType.EffectTypeId;
            
            if (effectType == SkillEffectTypeId.TroopsTrainingSpeed ||
                effectType == SkillEffectTypeId.TechnologyResearchSpeed)
            {
                // Speed skills change construction acceleration, so it is recomputed at the event
                // time.
                user.ConstructionData.UpdateAcceleration(user, Time);
            }
            else if (effectType == SkillEffectTypeId.AdditionalRobberyCount && _skill.SkillType.LevelInfos[_skill.ConstructionInfo.Level - 1].EffectValue != 0.0)
            {
                // The effect value is read for the new level (index Level - 1). The robbery date
                // is refreshed only when that level grants a nonzero value.
                user.Units.RefreshNextAvailableRobberyDate();
            }

            user.Notifications.SkillResearchCompleted(_skill, Time);
            user.Skills.OnChanged.Enqueue(_skill);
        }
    }
}

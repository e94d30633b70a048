/*
 * Starts improving one skill to its next level and spends one skill point. Validate checks the
 * points and that no other improvement is running. For a skill not yet owned it checks the
 * prerequisites, and for an owned one the level cap. PreEdit creates the skill if needed and sets
 * its start and finish times without raising its level; Edit takes the server's copy of the skill
 * and schedules a notification; Undo clears the times and refunds the point.
 */
using System;
using System.Linq;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Skills.Commands
{
    public class ImproveSkillCmd : UserEditCmd<ImproveSkillCmd.Input, ImproveSkillCmd.Output>
    {
        public class Input
        {
            [Json("i")]
            public int SkillTypeId;
        }

        public class Output
        {
            [Json("s")]
            public Skill Skill;
        }

        public ImproveSkillCmd(int skillTypeId)
        {
            EventCategory = EventCategory.Skills;
            Init("ImproveSkill", new Input
            {
                SkillTypeId = skillTypeId,
            });
        }

        override protected void Validate(UserReadContext user, Input input)
        {
            // Checked first, so with no points no other error is reported.
            if (user.Skills.Points == 0)
                throw new ClientLogicException(ErrorCode.Skill_NotEnoughSkillPoints, "Not enough skill points to improve skill");
            if (user.Skills.Get().Any(s => s.ConstructionInfo.ConstructionStartTime != null))
                throw new ClientLogicException(ErrorCode.Skill_SkillImprovementInProgress, "Skill improvement already in progress");
            var skill = user.Skills[input.SkillTypeId];
            if (skill == null)
            {
                var skillType = StaticData.Current.SkillData.GetSkillType(input.SkillTypeId);
                if (skillType == null)
                    throw new ClientLogicException(ErrorCode.Generic_InvalidObjectType, "Invalid skill type");
                // A new skill needs every required skill owned at no less than its required level;
                // prerequisites are not rechecked for an owned skill.
                if (skillType.RequiredSkills != null && skillType.RequiredSkills.Any(rq =>
                {
                    var reqSkill = user.Skills[rq.SkillTypeId];
                    return reqSkill == null || reqSkill.ConstructionInfo.Level < rq.RequiredLevel;
                }))
                    throw new ClientLogicException(ErrorCode.Skill_RequiredSkillMissing, "Required skill missing");
            }
            else
            {
                // E.g. a skill with 5 level infos that is already at level 5 cannot go to 6.
                if (skill.ConstructionInfo.Level + 1 > skill.SkillType.LevelInfos.Length)
                    throw new ClientLogicException(ErrorCode.Skill_MaximumLevelReached, "Skill maximum level reached");
            }
        }

        override protected void PreEdit(UserEditContext user, Input input)
        {
            // A skill not yet owned is created and added here; Undo removes it again when its
            // level is 0.
            var skill = user.Skills[input.SkillTypeId] ?? user.Skills.MakeAndAdd(input.SkillTypeId);
            var level = skill.ConstructionInfo.Level + 1;
            var start = user.Normalization.Time;
            // The duration comes from the info of the level being reached; it is added to the
            // normalized time and the result is normalized again.
            var finish = start.AddSeconds(skill.SkillType.GetLevelInfo(level).ImprovementSeconds).NormalizeTime();
            skill.ConstructionInfo.ConstructionStartTime = start;
            skill.ConstructionInfo.ConstructionFinishTime = finish;
            user.Skills.Points -= 1;
            user.Skills.OnChanged.Enqueue(skill);
        }

        override protected void Edit(UserEditContext user, Input input, Output output)
        {
            var existingSkill = user.Skills[input.SkillTypeId];
            // The server's skill is authoritative: it is added when no local one exists, otherwise
            // merged into the local one.
            if (existingSkill == null)
                user.Skills.Add(output.Skill);
            else
                existingSkill.Update(user, output.Skill);
            user.Skills.OnChanged.Enqueue(existingSkill);
            var finish = output.Skill.ConstructionInfo.ConstructionFinishTime;
            if (finish != null)
                AppModel.LocalNotifications.ScheduleSkill(input.SkillTypeId, (DateTime)finish);
        }

        override protected bool Undo(UserEditContext user, Input input)
        {
            var existingSkill = user.Skills[input.SkillTypeId];
            // A level of 0 marks a skill that only exists because PreEdit created it, so it is
            // taken out of the list.
            if (existingSkill.ConstructionInfo.Level == 0)
                user.Skills.Remove(input.SkillTypeId);
            existingSkill.ConstructionInfo.ConstructionStartTime = null;
            existingSkill.ConstructionInfo.ConstructionFinishTime = null;
            user.Skills.Points += 1;
            user.Skills.OnChanged.Enqueue(existingSkill);
            return false;
        }
    }
}

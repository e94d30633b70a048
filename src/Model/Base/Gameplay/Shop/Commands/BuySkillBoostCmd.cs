/*
 * Speeds up a skill that is under construction by buying a boost. Without a black market item the
 * skill finishes now for a resource price; with an item, its finish time is pulled forward by the
 * item's boost seconds. FillInput names the skill's type and the instant-skill boost type.
 * Validate checks that both construction times are set and, when no item is used, that resources
 * cover the price. PreEdit saves the old times, changes them and cancels the skill's local
 * notification. Undo writes the saved times back and reschedules the notification at the old
 * finish, so it relies on PreEdit having run first.
 */
using System;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    public class BuySkillBoostCmd : BuyBoostCmd
    {
        #region Constructors and Destructor

        /// <summary>
        /// The skill reference is resolved again against each context it is given. A null
        /// blackMarketItemId means the boost is paid with resources instead of an item.
        /// </summary>
        public BuySkillBoostCmd(UserRef<Skill> skillRef, int? blackMarketItemId = null)
            : base(blackMarketItemId)
        {
            _skillRef = skillRef;
        }

        #endregion

        #region Instance Methods

        protected override void FillInput(UserReadContext user, Input input)
        {
            Skill skill = _skillRef.Get(user);

            input.ObjectId = skill.TypeId;
            input.TypeId = BoostTypeId.InstantSkill;
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            base.Validate(user, input);

            Skill skill = _skillRef.Get(user);
            // Both times must be present because PreEdit reads their values without checking.
            if (!skill.ConstructionInfo.ConstructionStartTime.HasValue || !skill.ConstructionInfo.ConstructionFinishTime.HasValue)
            {
                throw new ClientLogicException(ErrorCode.Skill_SkillInstantIsNotInProgress, "Skill instant is not in progress");
            }

            // When an item is used, no resource check is made here.
            if (input.BlackMarketItemId == null && !user.Resources.IsEnough(input.Price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            Skill skill = _skillRef.Get(user);

            // Kept so Undo can put back the exact times held before the boost.
            _prevStartTime = skill.ConstructionInfo.ConstructionStartTime.Value;
            _prevFinishTime = skill.ConstructionInfo.ConstructionFinishTime.Value;
            if (input.BlackMarketItemId == null)
            {
                // With no item, the construction ends at the current normalization time.
                skill.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
            }
            else
            {
                // Example: finish 12:00 and a 3600 s boost give 11:00. If now is 11:30, then 11:00
                // is not later than now, so the finish is set to now. If now is 10:30, the finish
                // becomes 11:00 and the start also moves back one hour, which keeps the duration
                // unchanged.
                DateTime time = _prevFinishTime.AddSeconds(-Item.BoostData.TimeSeconds);
                if (time <= user.Normalization.Time)
                {
                    skill.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                }
                else
                {
                    skill.ConstructionInfo.ConstructionFinishTime = time;
                    skill.ConstructionInfo.ConstructionStartTime = _prevStartTime.AddSeconds(-Item.BoostData.TimeSeconds);
                }
            }
            // Set in every branch, including a partial item boost. Undo clears it again.
            skill.ConstructionInfo.InstantFinish = true;
            
            // The old notification would fire at a finish time that no longer holds.
            AppModel.LocalNotifications.CancelSkill(skill.TypeId);
            
            base.PreEdit(user, input);
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            Skill skill = _skillRef.Get(user);
            skill.ConstructionInfo.ConstructionStartTime = _prevStartTime;
            skill.ConstructionInfo.ConstructionFinishTime = _prevFinishTime;
            skill.ConstructionInfo.InstantFinish = false;
            
            AppModel.LocalNotifications.ScheduleSkill(skill.TypeId, _prevFinishTime);

            return base.Undo(user, input);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Written in PreEdit and read only by Undo.
        /// </summary>
        private DateTime _prevStartTime;
        private DateTime _prevFinishTime;
        private readonly UserRef<Skill> _skillRef;

        #endregion
    }
}

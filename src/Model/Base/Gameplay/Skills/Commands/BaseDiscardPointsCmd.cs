/*
 * Lowers skill levels and returns the discarded levels to the user's free skill points, paid
 * either with a black-market item (the first such discard is free) or with resources. The shared
 * base validates the request, applies the change locally in PreEdit and reverts it in Undo. Each
 * subclass takes its payment in Validate and PreEdit, reconciles it with the server's output in
 * Edit, and refunds it in Undo before delegating to the base. Fields set in Validate and PreEdit
 * are read back by later steps of the same command instance, so Validate must run before PreEdit
 * and PreEdit before Undo.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Gameplay.Normalization;
using Json;

namespace Assets.Model.Base.Gameplay.Skills.Commands
{
    public abstract class BaseDiscardPointsCmd<TOutput> : UserEditCmd<BaseDiscardPointsCmd<TOutput>.Input, TOutput>
    {
        public class Input
        {
            /// <summary>
            /// Keys are skill type ids; values are the number of levels to remove from that skill.
            /// </summary>
            [Json("i")]
            public Dictionary<int, int> PointsBySkillTypeId;
        }

        override protected void Validate(UserReadContext user, Input input)
        {
            if (input.PointsBySkillTypeId.Count == 0)
                throw new ClientLogicException(ErrorCode.Skill_WrongPointsAmountToDiscard,  "Empty discard list sent");
            foreach (var pair in input.PointsBySkillTypeId)
            {
                if (pair.Value <= 0)
                    throw new ClientLogicException(ErrorCode.Skill_WrongPointsAmountToDiscard, "Zero or negative points to discard sent");
                // Per entry the count must be positive, and the skill must exist, must not be
                // under improvement and must have at least that many levels; e.g. a skill at level
                // 2 with a request of 3 is rejected.
                var skill = user.Skills[pair.Key];
                if (skill == null)
                    throw new ClientLogicException(ErrorCode.Skill_SkillNotFound,  string.Format("Skill {0} not found", pair.Key));
                if (skill.ConstructionInfo.ConstructionStartTime != null)
                    throw new ClientLogicException(ErrorCode.Skill_CouldNotDiscardPointsFromImprovingSkill, "Could not discard points from improving skill");
                if (pair.Value <= 0 || skill.ConstructionInfo.Level < pair.Value)
                    throw new ClientLogicException(ErrorCode.Skill_WrongPointsAmountToDiscard, "Wrong points amount to discard passed");
            }
        }

        /// <summary>
        /// Robbery date before the discard, saved by PreEdit so Undo can restore it even if a
        /// refresh changed it.
        /// </summary>
        private DateTime? _prevNextAvailableRobberyTime;
        protected override void PreEdit(UserEditContext user, Input input)
        {
            var totalPointsDiscarded = 0;
            _prevNextAvailableRobberyTime = user.Units.NextAvailableRobberyDate;
            foreach (var pair in input.PointsBySkillTypeId)
            {
                var skill = user.Skills[pair.Key];
                var prevLevel = skill.ConstructionInfo.Level;
                skill.ConstructionInfo.Level -= pair.Value;
                totalPointsDiscarded += pair.Value;
                // Losing levels of an AdditionalRobberyCount skill can lower the allowed robbery
                // count, so the next robbery date is recalculated only when that count actually
                // drops.
                if (skill.SkillType.EffectTypeId == SkillEffectTypeId.AdditionalRobberyCount)
                {
                    // Effect values are indexed by level minus one; e.g. going from level 3 to 1
                    // compares LevelInfos[2] with LevelInfos[0], and dropping to level 0 counts as
                    // zero robberies.
                    var prevRobberiesCount = (int)skill.SkillType.LevelInfos[prevLevel - 1].EffectValue;
                    var newRobberiesCount = skill.ConstructionInfo.Level != 0
                                                   ? (int)skill.SkillType.LevelInfos[skill.ConstructionInfo.Level - 1].EffectValue
                                                   : 0;
                    var robberiesDiff = prevRobberiesCount - newRobberiesCount;
                    if (robberiesDiff > 0)
                        user.Units.RefreshNextAvailableRobberyDate();
                }
            }
            // Every discarded level becomes one free point, and each command counts as one discard
            // attempt whatever its size. That count sets the discard price and decides whether an
            // item discard is free.
            user.Skills.Points += totalPointsDiscarded;
            user.Skills.PointDiscardsCount += 1;
            // Acceleration is recalculated at the normalized time because skill levels changed.
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
        }

        /// <summary>
        /// Restores levels and points by the same amounts and puts back the saved robbery date
        /// instead of recalculating it.
        /// </summary>
        protected override bool Undo(UserEditContext user, Input input)
        {
            var totalPointsDiscarded = 0;
            foreach (var pair in input.PointsBySkillTypeId)
            {
                var skill = user.Skills[pair.Key];
                skill.ConstructionInfo.Level += pair.Value;
                totalPointsDiscarded += pair.Value;
            }
            user.Units.NextAvailableRobberyDate = _prevNextAvailableRobberyTime;
            user.Skills.Points -= totalPointsDiscarded;
            user.Skills.PointDiscardsCount -= 1;
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
            return false;
        }

        /// <summary>
        /// Subclasses pass their command name; the input holds the caller's dictionary as given.
        /// </summary>
        protected BaseDiscardPointsCmd(string commandName, Dictionary<int, int> pointsBySkillTypeId)
        {
            EventCategory = EventCategory.Skills;
            Init(commandName, new Input
            {
                PointsBySkillTypeId = pointsBySkillTypeId,
            });
        }
    }

    public class DiscardPointsByItemCmd : BaseDiscardPointsCmd<DiscardPointsByItemCmd.Output>
    {
        public class Output
        {
            [Json("p")]
            public long RemovedItemId;
        }
        
        /// <summary>
        /// True when the user has never discarded before; set in Validate and read by PreEdit and
        /// Undo.
        /// </summary>
        private bool _isFreeDiscard;

        public DiscardPointsByItemCmd(Dictionary<int, int> pointsBySkillTypeId): base("DiscardPointsByItem", pointsBySkillTypeId)
        {
        }


        override protected void Validate(UserReadContext user, BaseDiscardPointsCmd<Output>.Input input)
        {
            _isFreeDiscard = user.Skills.PointDiscardsCount == 0;
            if (!_isFreeDiscard && !user.BlackMarket.HasItems((int)BlackMarketItemId.SkillPointsDiscard))
                throw new ClientLogicException(ErrorCode.Skill_NoDiscardItemFound, "You have no item for skill point discard");
            base.Validate(user, input);
        }

        /// <summary>
        /// The item taken locally in PreEdit; it stays null for a free discard.
        /// </summary>
        private UserBlackMarketItem _item;
        protected override void PreEdit(UserEditContext user, BaseDiscardPointsCmd<Output>.Input input)
        {
            if (!_isFreeDiscard)
                _item = user.BlackMarket.RemoveItem((int)BlackMarketItemId.SkillPointsDiscard);

            base.PreEdit(user, input);
        }

        /// <summary>
        /// Reconciles the local item removal with the server's, where a RemovedItemId of -1 means
        /// the server removed none. If the server removed one but no item was taken locally, that
        /// item is removed. If one was taken locally but the server removed none, it is given back.
        /// If both removed items with different ids, the local one is given back and the server's
        /// is removed.
        /// </summary>
        protected override void Edit(UserEditContext user, BaseDiscardPointsCmd<Output>.Input input, Output output)
        {
            if (_item == null && output.RemovedItemId != -1)
                user.BlackMarket.RemoveItem(output.RemovedItemId);

            if (_item != null && output.RemovedItemId == -1)
                user.BlackMarket.AddItem(_item);

            if (_item != null && output.RemovedItemId != -1 && _item.Id != output.RemovedItemId)
            {
                user.BlackMarket.AddItem(_item);
                user.BlackMarket.RemoveItem(output.RemovedItemId);
            }

            base.Edit(user, input, output);
        }

        protected override bool Undo(UserEditContext user, BaseDiscardPointsCmd<Output>.Input input)
        {
            if (!_isFreeDiscard)
                user.BlackMarket.AddItem(_item);

            return base.Undo(user, input);
        }
    }

    public class DiscardPointsCmd : BaseDiscardPointsCmd<DiscardPointsCmd.Output>
    {
        public class Output
        {
            [Json("p")]
            public Resources Price;
        }

        /// <summary>
        /// Computed in Validate from the current discard count and charged in PreEdit, so it is the
        /// price from before this discard is counted.
        /// </summary>
        private Resources _price;

        public DiscardPointsCmd(Dictionary<int, int> pointsBySkillTypeId): base("DiscardPoints", pointsBySkillTypeId)
        {
        }


        override protected void Validate(UserReadContext user, BaseDiscardPointsCmd<Output>.Input input)
        {
            _price = user.Skills.GetDiscardPrice();
            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources,"Not enough resources to pay for points discard");
            base.Validate(user, input);
        }

        protected override void PreEdit(UserEditContext user, BaseDiscardPointsCmd<Output>.Input input)
        {
            user.Resources.Substract(_price);
            base.PreEdit(user, input);
        }

        protected override void Edit(UserEditContext user, BaseDiscardPointsCmd<Output>.Input input, Output output)
        {
            // If the server charged a different price, the difference between the local price and
            // the server price is added back, leaving the static price as it is.
            if (_price.NotEquals(output.Price))
            {
                // E.g. a local price of 100 and a server price of 80 put 20 back, leaving a net
                // charge of 80.
                user.Resources.Add(Resources.Substract(_price, output.Price));
            }
            base.Edit(user, input, output);
        }

        protected override bool Undo(UserEditContext user, BaseDiscardPointsCmd<Output>.Input input)
        {
            // Refunds the locally computed price before the base restores the skills.
            user.Resources.Add(_price);
            return base.Undo(user, input);
        }
    }
}

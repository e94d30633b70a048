/*
 * State of one bluelight event for the user, read from JSON with short keys, with merge and hash
 * logic. Update copies the scalar fields from a fresher copy and queues OnChanged once if any of
 * them differed. It then takes the step points array and the bonus list by reference. CalcHash
 * folds every field, including both collections, into one int with the multiply-by-397 pattern.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Json;

namespace Assets.Model.Base.Gameplay.Bluelight.Data
{
    public class BluelightState : IUpdatable<BluelightState>
    {
        [JsonAttribute("i")]
        public long EventId;

        [JsonAttribute("gi")]
        public int UserGroupId;

        [JsonAttribute("si")]
        public int StepId;

        [JsonAttribute("sp")]
        public double[] StepsPoints;

        [JsonAttribute("d")]
        public int LastDepositId;

        [JsonAttribute("pc")]
        public double Points;

        [JsonAttribute("pr")]
        public double PointsRequired;

        [JsonAttribute("st")]
        public DateTime BeginTime;

        [JsonAttribute("et")]
        public DateTime EndTime;

        [JsonAttribute("bs")]
        public BluelightStateId StateId;

        [JsonAttribute("bi")]
        public BlackMarketItemId BonusId;

        [JsonAttribute("ob")]
        public List<BlackMarketItemId> ObtainedBonusIds;

        public void Update(UserEditContext user, BluelightState other)
        {
            var isChanged = false;
            isChanged |= UpdatableUtils.Update(ref EventId, other.EventId);
            isChanged |= UpdatableUtils.Update(ref UserGroupId, other.UserGroupId);
            isChanged |= UpdatableUtils.Update(ref StepId, other.StepId);
            isChanged |= UpdatableUtils.Update(ref LastDepositId, other.LastDepositId);
            isChanged |= UpdatableUtils.Update(ref Points, other.Points);
            isChanged |= UpdatableUtils.Update(ref PointsRequired, other.PointsRequired);
            isChanged |= UpdatableUtils.Update(ref BeginTime, other.BeginTime);
            isChanged |= UpdatableUtils.Update(ref EndTime, other.EndTime);
            isChanged |= UpdatableUtils.Update(ref StateId, other.StateId);
            isChanged |= UpdatableUtils.Update(ref BonusId, other.BonusId);
            // The event depends only on the scalar fields; a difference only in StepsPoints or
            // ObtainedBonusIds queues nothing.
            if (isChanged)
            {
                user.Bluelight.OnChanged.Enqueue(this);
            }
            // The collections are reassigned after the check, so this state and other end up
            // sharing the same array and list objects.
            StepsPoints = other.StepsPoints;
            ObtainedBonusIds = other.ObtainedBonusIds;
        }

        /// <summary>
        /// The arrays are hashed by their contents, so two lists with the same content hash
        /// alike.
        /// </summary>
        public int CalcHash()
        {
            // Each step multiplies the running value by 397 before the XOR, so field order
            // matters: swapping the values of StepId and LastDepositId changes the result.
            var result = EventId.GetHashCode();
            result = (result * 397) ^ UserGroupId;
            result = (result * 397) ^ StepId;
            result = (result * 397) ^ LastDepositId;
            result = (result * 397) ^ Points.GetHashCode();
            result = (result * 397) ^ PointsRequired.GetHashCode();
            result = (result * 397) ^ BeginTime.GetHashCode();
            result = (result * 397) ^ EndTime.GetHashCode();
            result = (result * 397) ^ StateId.GetHashCode();
            result = (result * 397) ^ BonusId.GetHashCode();
            // A null collection contributes 0 instead of calling CalcHash on it.
            result = (result * 397) ^ (StepsPoints != null ? StepsPoints.CalcHash() : 0);
            result = (result * 397) ^ (ObtainedBonusIds != null ? ObtainedBonusIds.CalcHash() : 0);
            return result;
        }
    }
}

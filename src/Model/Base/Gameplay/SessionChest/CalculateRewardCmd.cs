/*
 * Asks the server to decide the reward for a finished session chest and stores the prize it
 * returns. Validate allows this only once the chest timer has reached the current normalized time
 * and no reward is waiting; a finish time equal to now passes.
 */
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Network.GameServer;
using Json;


namespace Assets.Model.Base.Gameplay.SessionChest
{
    public class CalculateRewardCmd : UserEditCmd<CalculateRewardCmd.Output>
    {
        public CalculateRewardCmd()
        {
            Init("CalculateReward");
        }

        protected override void Validate(UserReadContext user)
        {
            if(user.SessionChest.NextChestFinishTime > user.Normalization.Time)
                throw new ClientLogicException("Too early to calculate reward");
            if(user.SessionChest.AvailableChestReward != null)
                throw new ClientLogicException("Reward has been calculated already");
        }

        /// <summary>
        /// Nothing changes locally before the reply, so there is nothing to undo.
        /// </summary>
        protected override void Edit(UserEditContext user, Output output)
        {
            user.SessionChest.AvailableChestReward = output.Prize;
        }

        public class Output
        {
            [Json("p")]
            public UserPrize Prize;
        }
    }
}

/*
 * Claims the loyalty-program prizes for a list of days as one user edit. The constructor snapshots
 * the black market's LastItemId and picks the static day entries whose Day is in the request, and
 * Validate checks the request against the static day range and the user's per-day flags. PreEdit
 * clears each day's flag, merges the day prizes into one UserPrize and grants it locally, keeping
 * the undo state. Edit swaps those predicted gains for the figures in the server's Output, and
 * Undo restores the flags, the LastItemId snapshot and the granted prize.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.LoyalityProgram.Commands
{
    public class GiveLoyaltyProgramPrizeCmd : UserEditCmd<GiveLoyaltyProgramPrizeCmd.Input,
        GiveLoyaltyProgramPrizeCmd.Output>
    {
        public class Input
        {
            [JsonAttribute("d")]
            public List<int> Days;
        }

        /// <summary>
        /// Server's answer: the actual gains that Edit writes over the locally predicted ones.
        /// </summary>
        public class Output
        {
            [JsonAttribute("r")]
            public Resources Resources;

            [JsonAttribute("u")]
            public Unit BunkerUnit;

            [JsonAttribute("e")]
            public long Experience;

            [JsonAttribute("s")]
            public int SkillPoints;

            [JsonAttribute("b")]
            public Dictionary<int, int> UserBoughtItems;

            [JsonAttribute("m")]
            public List<ResourceMiningBoost> MiningBoosts;
        }

        /// <summary>
        /// Static entries for the requested days, in static-data order; a requested day with no
        /// static entry does not appear here.
        /// </summary>
        private readonly LoyalityProgramDay[] _loyalityProgramDays;
        private readonly long _lastItemId;
        /// <summary>
        /// Sum of all selected days' prizes, built in PreEdit; stays null when no static day
        /// matched.
        /// </summary>
        private UserPrize _resultPrize;
        private RewardUndoState _rewardState;

        public GiveLoyaltyProgramPrizeCmd(List<int> days)
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                _lastItemId = user.BlackMarket.LastItemId;
            }
            _loyalityProgramDays = StaticData.Current.LoyaltyProgramData.LoyalityProgramDays.Where(lpday => days.Contains(lpday.Day)).ToArray();
            Init("LoyalityProgramManager.GiveLoyalityProgramPrize", new Input
            {
                Days = days,
            });
        }


        protected override void Validate(UserReadContext user, Input input)
        {
            // Day 0 passes this range check but fails the next one, because DayWithPrize accepts
            // only days from 1.
            if (input.Days.Any(day => day < 0) || input.Days.Any(day => day > StaticData.Current.LoyaltyProgramData.MaxLoyalityProgramDay))
            {
                throw new System.ArgumentOutOfRangeException("input");
            }
            if (input.Days.Any(day => !user.LoyalityProgram.DayWithPrize(day)))
            {
                throw new ClientLogicException(ErrorCode.LoyalityProgram_NoPrizeForSuchDay, "There is no prize for such day");
            }
            // Rejects a selected static day without a Prize, so PreEdit never merges a null prize.
            if (_loyalityProgramDays.Any(lpd => lpd.Prize == null))
            {
                throw new ClientLogicException(ErrorCode.LoyalityProgram_NoPrizeForSuchDay, "There is no prize for such day");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            foreach (var lpd in _loyalityProgramDays)
            {
                // Marks the day as claimed before the prize is granted; Undo sets it back to true.
                user.LoyalityProgram.SetDayPrize(lpd.Day, false);
                // Merge's result is kept, so prizes accumulate across days; the first pass starts
                // from an empty UserPrize.
                _resultPrize = (_resultPrize ?? new UserPrize()).Merge(lpd.Prize);
            }
            if (_resultPrize != null)
            {
                _rewardState = user.Shop.GivePrize(_resultPrize);
            }
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            if (output.BunkerUnit != null)
            {
                var unit = user.Units.FindInBunkerUnit();
                if (unit != null)
                {
                    unit.Update(user, output.BunkerUnit);
                }
                else
                {
                    user.Units.Add(output.BunkerUnit);
                }
            }
            // Takes back the resources PreEdit granted before adding the server's figures, so the
            // net change is the server's amount.
            if (_resultPrize != null && _resultPrize.Resources != null)
            {
                user.Resources.Substract(_resultPrize.Resources);
            }
            if (output.Resources != null)
            {
                user.Resources.Add(output.Resources);
            }

            // Example: PreEdit granted 3 points and the server reports 5, so Points grows by 2;
            // equal values leave Points untouched.
            var skillPoints = _resultPrize == null ? 0 : _resultPrize.SkillPoints;
            if (skillPoints != output.SkillPoints)
            {
                user.Skills.Points += output.SkillPoints - skillPoints;
            }

            // Same swap for black market items: remove the predicted counts, then add the
            // server's.
            if (_resultPrize != null && _resultPrize.BlackMarketItems != null)
            {
                foreach (var i in _resultPrize.BlackMarketItems)
                {
                    user.BlackMarket.RemoveItems(i.Key, i.Value);
                }
            }

            if (output.UserBoughtItems != null)
            {
                foreach (var i in output.UserBoughtItems)
                {
                    user.BlackMarket.AddItems(i.Key, i.Value);
                }
            }
            if (output.MiningBoosts != null)
            {
                user.ConstructionData.ResourceMiningBoosts = output.MiningBoosts;
            }
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            // Resets the black market id counter to its value at construction time, whatever the
            // local grant changed.
            user.BlackMarket.LastItemId = _lastItemId;
            foreach (var lpd in _loyalityProgramDays)
            {
                user.LoyalityProgram.SetDayPrize(lpd.Day, true);
            }
            if (_rewardState != null && _resultPrize != null)
            {
                user.Shop.UndoGivePrize(_rewardState, _resultPrize);
                // Reports the level-up flag recorded when the prize was granted; false when
                // nothing was granted.
                return _rewardState.LevelUp;
            }
            return false;
        }
    }
}

/*
 * Backs one day cell of the daily loyalty calendar. Set stores the day, builds its localized day
 * label and reward list, then works out the open/closed and prize states from the user data. Click
 * asks the server for that day's prize and, after success, recomputes the states from a fresh user
 * read; a flag drops further clicks while a request runs.
 */
namespace Assets.ViewModel.Base.Forms.DailyLoyalty
{
    using Assets.Model.Base;
    using Assets.Model.Base.Common.Localization;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Base.Gameplay.LoyalityProgram.Commands;
    using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Misc;
    using Assets.ViewModel.Base.Controls.TrophyItems;
    using Assets.ViewModel.Base.Forms.Questinfo;
    using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class DailyLoyaltyItemContext : SimpleContext, ISettableContext2<LoyalityProgramDay>
    {
        public readonly IntProperty DayStateId = new IntProperty();
        public readonly IntProperty DayPrizeStateId = new IntProperty();
        public readonly StringProperty DayNumber = new StringProperty();
        public readonly Collection<TrophyItemRegularContext> Rewards = new Collection<TrophyItemRegularContext>();
        public readonly IntProperty RewardsCount = new IntProperty();

        /// <summary>
        /// Set when the command starts and cleared when it finishes, whether it succeeded or not,
        /// so clicks during a request are ignored.
        /// </summary>
        private bool _isCommandInProgress;
        /// <summary>
        /// Stays null until Set gets a non-null day; Click and UpdateLoyaltyDayState do nothing
        /// while it is null.
        /// </summary>
        private LoyalityProgramDay _day;

        public void Set(UserReadContext user, LoyalityProgramDay day)
        {
            if (day == null)
                return;
            _day = day;

            // The template is chosen from DayStateId as it stands before UpdateLoyaltyDayState
            // runs at the end of this method, so it follows the state left by the previous Set or
            // Click.
            var dayNumberTemplate = Localizer.Instance.Localize(DayStateId == (int)DayStateEnum.Closed
                ? "forms-dailyLoyalty-disabledNumber"
                : "forms-dailyLoyalty-activeNumber");
            // The inner format puts the day number into the chosen template, and that text then
            // fills the outer day label.
            DayNumber.Set(String.Format(Localizer.Instance.Localize("forms-dailyLoyalty-day"), String.Format(dayNumberTemplate, day.Day)));
            var rewards = TrophiesHelper.GetTrophyItemContexts(user, day.Prize).ToList();
            CollectionUtils.Set(Rewards, user, rewards);
            RewardsCount.Set(rewards.Count);
            UpdateLoyaltyDayState(user);
        }

        private void UpdateLoyaltyDayState(UserReadContext user)
        {
            if (_day == null)
                return;

            var loyaltyState = DailyLoyaltyHelper.GetLoyaltyState(user, _day);
            var loyaltyPrizeState = DailyLoyaltyHelper.GetLoyaltyPrizeState(user, _day, loyaltyState);

            DayStateId.Set(loyaltyState ? (int)DayStateEnum.Open : (int)DayStateEnum.Closed);

            // A null prize state maps to Idle, false maps to Collected and true maps to
            // NotCollected.
            DayPrizeStateId.Set(loyaltyPrizeState == null ? (int)DayPrizeStateEnum.Idle :
                loyaltyPrizeState.Value == false ? (int)DayPrizeStateEnum.Collected : (int)DayPrizeStateEnum.NotCollected);
        }

        public void Click()
        {
            if (_day == null || _isCommandInProgress)
                return;

            // The command takes a list of days, so this day alone is sent as a one-element list.
            var days = new List<int> { _day.Day };
            var cmd = new GiveLoyaltyProgramPrizeCmd(days);
            cmd.IfStarting(x => _isCommandInProgress = true)
                .IfOk(x =>
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    UpdateLoyaltyDayState(user);
                }
            }).IfFinished(x => _isCommandInProgress = false)
                .Execute();
        }
    }
}

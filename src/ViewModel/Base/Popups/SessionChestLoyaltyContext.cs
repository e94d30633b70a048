/*
 * Drives a popup for the session chest reward. Refresh compares the chest finish time with the
 * normalized time. While time remains, it shows a countdown and subscribes to normalized ticks,
 * which RefreshOnNormalized handles. Once time is up, it shows the reward already on the user or
 * asks for one to be calculated through GetPrize. SetPrize fills either a combined text for
 * multi-resource packages or a single trophy view, and two flags keep the calculate and claim
 * commands from starting again while one is running.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.SessionChest;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.Questinfo;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using System.Linq;

namespace Assets.ViewModel.Base.Popups
{
    public class SessionChestLoyaltyContext : PopupContextRefreshable<SessionChestLoyaltyContext>
    {
        public readonly StringProperty TimeForPresent = new StringProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();
        public readonly VariableContext<TrophyItemSessionLoyaltyContext> Gift = new VariableContext<TrophyItemSessionLoyaltyContext>(null);
        /// <summary>
        /// Stored as an int in StateProperty for the view.
        /// </summary>
        public enum State { Waiting, Finished }
        public readonly IntProperty StateProperty = new IntProperty();
        public readonly StringProperty GiftExplanation = new StringProperty();
        public readonly BoolProperty ResourcesPackageIconShow = new BoolProperty();
        
        /// <summary>
        /// Set while ClaimSessionChestRewardCmd runs and cleared in its finished callback, so
        /// repeated taps start only one claim at a time.
        /// </summary>
        private bool _claimingRewardInProgress = false;

        /// <summary>
        /// The same guard, for CalculateRewardCmd in GetPrize.
        /// </summary>
        private bool _gettingPriseInProgress = false;

        protected override void Refresh(UserReadContext user = null)
        {
            var timeSpanLeft = user.SessionChest.NextChestFinishTime - user.Normalization.Time;

            // Exactly zero seconds left counts as finished, as in RefreshOnNormalized.
            if (timeSpanLeft.TotalSeconds > 0)
            {
                TimeForPresent.Set(FormatHelper.GetDateTimeString(timeSpanLeft, DateFormatModes.ThreeValues, false, false, false, false));
                // From here RefreshOnNormalized updates the countdown on each normalized tick
                // until it disables the subscription.
                Subscriber.EnableOnNormalized(user);
                StateProperty.Set((int)State.Waiting);
            }
            else if (user.SessionChest.AvailableChestReward != null)
            {
                SetPrize(user);
            }
            else
            {
                GetPrize();
            }
        }

        private void ClaimReward()
        {
            if (_claimingRewardInProgress)
                return;

            _claimingRewardInProgress = true;

            new ClaimSessionChestRewardCmd()
                .IfOk(cmd => OnClose())
                .IfFinished(cmd => _claimingRewardInProgress = false)
                .Execute();
        }

        private void GetPrize()
        {
            if (_gettingPriseInProgress)
                return;

            _gettingPriseInProgress = true;

            new CalculateRewardCmd()
                .IfStarting(cmd =>
                {
                    IsLoading.Set(true);
                })
                .IfFinished(cmd =>
                {
                    IsLoading.Set(false);
                    _gettingPriseInProgress = false;
                })
                .IfOk(cmd =>
                {
                    // The prize is read from a fresh user context opened after the command, which
                    // the using block disposes once SetPrize is done.
                    using (var user = AppModel.ReadUser())
                    {
                        SetPrize(user);
                    }
                }).Execute();
        }

        private void SetPrize(UserReadContext user)
        {
            UserPrize userPrize = user.SessionChest.AvailableChestReward;
            DateTime currentTime = user.SessionChest.NextChestFinishTime;
            DateTime endTime = user.Normalization.Time;

            // Nothing is shown while there is no reward or the chest finish time is still after
            // the normalized time.
            if (userPrize == null || currentTime > endTime)
                return;

            // A package with more than one resource shows the package icon and a single text
            // listing uranium, titanite and money, each rounded to a whole number; Gift is not set
            // in this case.
            if (userPrize.Resources != null && userPrize.Resources.MoreThenOneResource())
            {
                ResourcesPackageIconShow.Set(true);
                var moneyInfo = string.Format(Localizer.Instance.Localize("controls-trophyItem-resourceInfo"),
                    Localizer.Instance.Localize("forms-radar-resourceType-money"), Math.Round(userPrize.Resources.Money));
                var uraniumInfo = string.Format(Localizer.Instance.Localize("controls-trophyItem-resourceInfo"),
                    Localizer.Instance.Localize("forms-radar-resourceType-uranium"), Math.Round(userPrize.Resources.Uranium));
                var titaniteInfo = string.Format(Localizer.Instance.Localize("controls-trophyItem-resourceInfo"),
                    Localizer.Instance.Localize("forms-radar-resourceType-titanite"), Math.Round(userPrize.Resources.Titanite));
                GiftExplanation.Set(string.Format("{0}, {1}, {2}", uraniumInfo, titaniteInfo, moneyInfo));
                StateProperty.Set((int)State.Finished);
                return;
            }

            var trophyItems = TrophiesHelper.GetTrophyItemContexts(user, userPrize);
            // Only the first trophy from the prize is shown; with none, the popup stays unchanged.
            var trophyItem = trophyItems.FirstOrDefault();
            if (trophyItem == null)
                return;

            var prize = new TrophyItemSessionLoyaltyContext();
            prize.Set(user, trophyItem);
     
            // Skill points use a localized text with the point value, boosts use the trophy's
            // description, and everything else uses its info text.
            if (trophyItem.Trophy == Types.SkillPoints)
                GiftExplanation.SetLocalizedValue("forms-obelisk-points", trophyItem.DoubleValue);
            else if(prize.ResourceBoostType.Value != 0 || prize.TimeBoostType.Value != 0)
                GiftExplanation.Set(prize.Description.Value);
            else
                GiftExplanation.Set(prize.Info.Value);
         
            Gift.SetValue(prize);
            StateProperty.Set((int)State.Finished);
            ResourcesPackageIconShow.Set(false);
        }
  
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // For a finish time 10 seconds ahead the span is 10 seconds and only the countdown
            // text changes; at 0 seconds or below the finish branch runs.
            var timeSpanLeft = user.SessionChest.NextChestFinishTime - user.Normalization.Time;
            if (timeSpanLeft.TotalSeconds <= 0)
            {
                if (user.SessionChest.AvailableChestReward != null)
                    SetPrize(user);
                else
                    GetPrize();

                // The tick subscription is dropped and the state is set to Finished even while
                // GetPrize is still loading, and the countdown text is cleared.
                Subscriber.DisableOnNormalized();
                StateProperty.Set((int)State.Finished);
                TimeForPresent.Set(string.Empty);
                return;
            }

            var formattedTimeString = FormatHelper.GetDateTimeString(timeSpanLeft, DateFormatModes.ThreeValues, false, false,
                false, false);
            TimeForPresent.Set(formattedTimeString);
        }

        protected void ButtonOkOnClick()
        {
            // Closing here does not claim the reward; only ButtonGetOnClick starts a claim.
            OnClose();
        }

        protected void ButtonGetOnClick()
        {
            ClaimReward();
        }

        protected void OnClose()
        {
            AppViewModel.Popups.Close(PopupType.SessionChestLoyaltyPopup);
        }
    }
}

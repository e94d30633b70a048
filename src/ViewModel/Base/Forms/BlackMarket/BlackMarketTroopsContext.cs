/*
 * Coordinates the black market troop tabs (strategy, attacking and defensive) and the one
 * AvailableAmount text they share. SetLimit runs when the selected category changes, on refresh,
 * on a user tab switch and on a normalized update. It picks the daily purchase limit of the
 * selected category and writes either the remaining count or the time until the next server day.
 * _isLimitReached carries the last result into Subscribe, which enables normalized updates only
 * while the limit is reached, so a flip of that flag forces a resubscribe.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Common.Misc;
using System;
using System.Globalization;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
    public class BlackMarketTroopsContext : RootTabsContext<Categories>
    {
        public readonly StringProperty AvailableAmount = new StringProperty();
        /// <summary>
        /// True when the last SetParams call found no purchases left; Subscribe reads it.
        /// </summary>
        private bool _isLimitReached;

        /// <summary>
        /// The troop tabs, in the order of the tab contexts.
        /// </summary>
        public enum Tab
        {
            StrategyTroops,
            AttackingTroops,
            DefensiveTroops
        }

        public class State
        {
            public bool ForceRefresh;
            public Tab TabToOpen = Tab.AttackingTroops;
        }

        /// <summary>
        /// Opens the state's tab; ForceRefresh is cleared on the state once it has been used.
        /// </summary>
        public void Set(State state)
        {
            if (state == null)
                return;

            if (state.ForceRefresh)
            {
                // Clearing the flag before marking dirty means a state object reused later does
                // not force another refresh.
                state.ForceRefresh = false;
                MarkAsDirty();
            }

            // Any tab other than StrategyTroops or DefensiveTroops opens the attacking troops tab.
            TrySetData(state.TabToOpen == Tab.StrategyTroops ? Categories.StrategyTroops
                : state.TabToOpen == Tab.DefensiveTroops ? Categories.DefensiveTroops
                : Categories.AttackingTroops);
        }


        public BlackMarketTroopsContext() : this(null, null, null)
        {
        }


        /// <summary>
        /// Any tab passed as null is replaced by a default one, so the parameterless constructor
        /// builds all three defaults.
        /// </summary>
        public BlackMarketTroopsContext(BlackMarketStrategyTroopsTabContext strategy,
                                        BlackMarketTroopsTabContext attacking, BlackMarketTroopsTabContext defensive)
            : base(false,
                   strategy ?? new BlackMarketStrategyTroopsTabContext(),
                   attacking ?? new BlackMarketTroopsTabContext(Categories.AttackingTroops),
                   defensive ?? new BlackMarketTroopsTabContext(Categories.DefensiveTroops)
                )
        {
        }


        public override bool TrySetData(Categories cat)
        {
            var prev = Data;
            var result = base.TrySetData(cat);
            // The limit text is rebuilt only when the base accepts the category and it differs
            // from the one before the call.
            if (result && prev != cat)
            {
                SetLimit();
            }
            return result;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Troops.OnTroopsChanged);
            Subscriber.Enable(user.Experience.OnLevelChanged);

            if (_isLimitReached)
            {
                Subscriber.EnableOnNormalized(user);
            }
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            SetLimit();
        }

        protected override void Refresh(UserReadContext user)
        {
            // Refreshing while the app is active but without static data throws, since SetLimit
            // reads limits from StaticData.Current.
            if (AppModel.IsActive && StaticData.Current == null)
            {
                throw new InvalidOperationException("Cannot init BlackMarketTroops without StaticData");
            }

            SetLimit();
        }
        
        protected void GetOnEnableCallback(IContext cx)
        {
            SetLimit();
        }


        private void SetLimit()
        {
            switch (Data)
            {
                case Categories.StrategyTroops:
                    SetStrategyTroopsLimit();
                    break;
                case Categories.AttackingTroops:
                case Categories.DefensiveTroops:
                    SetTroopsLimit();
                    break;
            }
        }

        protected override void OnTabIndexChangeByUser()
        {
            base.OnTabIndexChangeByUser();

            SetLimit();
        }


        public void SetStrategyTroopsLimit()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // Remaining purchases are the static daily limit minus the user's strategy
                // purchase count; for example, 10 minus 7 gives 3.
                var amount = StaticData.Current.BlackMarketData.StrategyTroopsPurchasesDailyLimit -
                             user.BlackMarket.StrategyTroopsPurchasesCount;

                SetParams(user, amount, "forms-blackMarket-strategyTroops-availableAfter",
                          "forms-blackMarket-strategyTroops-limit");
            }
        }

        public void SetTroopsLimit()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var amount = StaticData.Current.BlackMarketData.TroopsPurchasesDailyLimit -
                             user.BlackMarket.TroopsPurchasesCount;

                SetParams(user, amount, "forms-blackMarket-troops-availableAfter",
                          "forms-blackMarket-troops-limit");
            }
        }

        private void SetParams(UserReadContext user, int amount, string key1, string key2)
        {
            // Resubscribing only when the reached state flips lets Subscribe add or drop the
            // normalized countdown; an amount below zero counts as not reached.
            if (amount == 0 && !_isLimitReached || _isLimitReached && amount != 0)
            {
                MarkAsDirtyAndResubscribe();
            }

            _isLimitReached = amount == 0;
            // key2 is the count text and key1 the time text; the localized string is a format
            // whose {0} receives the count or the formatted time.
            var lockKey = !_isLimitReached ? key2 : key1;

            var countOrTime = !_isLimitReached
                                  ? amount.ToString(CultureInfo.InvariantCulture)
                                  : FormatHelper.GetDateTimeString(GetLeftTimeToUnlockBuying(user),
                                                                   DateFormatModes.Full, false, false,
                                                                   false, false);

            AvailableAmount.Set(string.Format(Localizer.Instance.Localize(lockKey), countOrTime));
        }

        private static TimeSpan GetLeftTimeToUnlockBuying(UserReadContext user)
        {
            // This is the same countdown as the resources form: the time from the user's
            // normalization time to the start of the next UTC day of server time.
            var nextAvaliableServerDate = AppModel.ServerTime.UtcNow.Date.AddDays(1);

            return nextAvaliableServerDate - user.Normalization.Time;
        }
    }
}

/*
 * Shows a discount event in the global events list. Set keeps the Discount and its event state
 * from GetDiscountEventState, then SetInfo fills name, state id, type id and the timer. On each
 * normalization tick SetDiscountTimer reads the state again and, if it changed, caches it and
 * reruns SetInfo. It then counts down to the start for a teaser, or to expiry for an active or
 * finished discount. When the countdown text turns empty, the ticks stop, the info is rebuilt and
 * OnDurationFinish is raised. Clicking opens the black market on a category picked from the first
 * type id.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.Tournaments;

namespace Assets.ViewModel.Base.Forms.GlobalEvents
{
    public class GlobalEventDiscountItemContext : GlobalEventSelectorItemContext
    {
        /// <summary>
        /// Stays null until Set receives a discount that has an Event; the timer, info and click
        /// paths all return early on null.
        /// </summary>
        private Discount _discount;
        /// <summary>
        /// Cached state that SetDiscountTimer compares against a fresh value; it also selects the
        /// name text and EventStateId.
        /// </summary>
        private GlobalEventsHelper.DisacountEventState _discountEventState;
        public readonly IntProperty EventStateId = new IntProperty();

        public override void Set(UserReadContext user, Params data)
        {
            base.Set(user, data);

            // On a missing discount or event, the previous _discount and _discountEventState are
            // left as they were.
            if (data.Discount == null || data.Discount.Event == null)
                return;

            _discount = data.Discount;
            _discountEventState = GlobalEventsHelper.GetDiscountEventState(user, data.Discount);
            SetInfo(user, data.Discount);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            SetDiscountTimer(user, _discount);

            if (!string.IsNullOrEmpty(Duration.Value))
                return;

            // SetInfo runs after the ticks are disabled, so the name reflects the state the
            // discount ended in.
            Subscriber.DisableOnNormalized();
            SetInfo(user, _discount);
            if (OnDurationFinish != null)
                OnDurationFinish();
        }

        private void SetInfo(UserReadContext user, Discount discount)
        {
            if (discount == null || discount.Event == null)
                return;

            GlobalEventStaticDiscountData discountStaticData = discount.Event.GlobalEventStaticDiscountData;

            // GetDiscountName returns an empty string for any state other than Teaser and
            // ActiveDiscount, e.g. Finished.
            Name.Set(GetDiscountName(discountStaticData, _discountEventState));
            EventStateId.Set((int)_discountEventState);

            // Only the first type id is shown; a null or empty list leaves TypeId unchanged.
            if (discountStaticData.TypeIds != null && discountStaticData.TypeIds.Count > 0)
                TypeId.Set(discountStaticData.TypeIds[0]);

            SetDiscountTimer(user, discount);
        }

        private void SetDiscountTimer(UserReadContext user, Discount discount)
        {
            if (discount == null)
                return;

            GlobalEventsHelper.DisacountEventState newDiscountEventState = GlobalEventsHelper.GetDiscountEventState(user, discount);

            // SetInfo calls back into SetDiscountTimer, but the cached state is updated first, so
            // the nested call sees no change and does not recurse again.
            if (_discountEventState != newDiscountEventState)
            {
                _discountEventState = newDiscountEventState;
                SetInfo(user, discount);
            }

            string durationDiscout = string.Empty;
            string labelTextDiscount = string.Empty;

            // Any other state value leaves both texts empty, which makes RefreshOnNormalized stop
            // the ticks on the same pass.
            switch (_discountEventState)
            {
                case GlobalEventsHelper.DisacountEventState.ActiveDiscount:
                case GlobalEventsHelper.DisacountEventState.Finished:
                    // Finished shares the expiry countdown with ActiveDiscount; the label depends
                    // on whether that countdown text is empty.
                    durationDiscout = GlobalEventsHelper.GetDurationString(discount.ExpirationTime - user.Normalization.Time);
                    labelTextDiscount = TournamentHelper.GetTimeDeadlineText(string.IsNullOrEmpty(durationDiscout));
                    break;
                case GlobalEventsHelper.DisacountEventState.Teaser:
                    durationDiscout = GlobalEventsHelper.GetDurationString(discount.StartTime - user.Normalization.Time);
                    labelTextDiscount = Localizer.Instance.Localize("forms-globalEventSelector-discount-leftTimeToStart");
                    break;
            }
            Duration.Set(durationDiscout);
            DeadlineTimeText.Set(labelTextDiscount);
        }

        private static string GetDiscountName(GlobalEventStaticDiscountData discountStaticData, GlobalEventsHelper.DisacountEventState state)
        {
            string discountValue = Localizer.Instance.Localize("forms-globalEventSelector-discount-value", discountStaticData.DiscountValue);
            switch (state)
            {
                case GlobalEventsHelper.DisacountEventState.Teaser:
                    return discountStaticData.UpcomingEventText + " " + discountValue;
                case GlobalEventsHelper.DisacountEventState.ActiveDiscount:
                    return discountStaticData.ActiveEventText + " " + discountValue;
            }

            return string.Empty;
        }

        protected override void ClickListItem()
        {
            if (_discount == null)
                return;
            if (_discount.Event.GlobalEventStaticDiscountData.TypeIds == null)
                return;
            var discountCategory = _discount.Event.GlobalEventStaticDiscountData.TypeIds;
            BlackMarketBaseContext.State state = null;
            // BlackMarket maps to AttackingTroops and Resurrection to Hospital. An empty list or
            // any other id falls back to Boosts, while a null list opens nothing.
            if (discountCategory.Count > 0)
                switch ((StaticDiscountTypeId)discountCategory[0])
                {
                    case StaticDiscountTypeId.BlackMarket:
                        state = new BlackMarketBaseContext.State(Categories.AttackingTroops);
                        break;
                    case StaticDiscountTypeId.Resurrection:
                        state = new BlackMarketBaseContext.State(Categories.Hospital);
                        break;
                }
            AppViewModel.Forms.Open(FormType.BlackMarketForm, state ?? new BlackMarketBaseContext.State(Categories.Boosts));
        }
    }
}

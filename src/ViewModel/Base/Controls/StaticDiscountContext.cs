/*
 * Shows a static discount chosen by DiscountType: an active flag, promo text, value text and a
 * countdown. While the context is enabled, a change of DiscountType marks it dirty. Refresh then
 * looks up the discount for the current type and fills the texts. RefreshOnNormalized updates the
 * timer and marks the context dirty again once the discount has expired.
 */
namespace Assets.ViewModel.Base.Controls
{
    using System;

    using Assets.Model.Base.Common.Localization;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Base.Gameplay.Quests;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Misc;

    using JetBrains.Annotations;

    public class StaticDiscountContext : RefreshableContext
    {
        #region Constants

        private const int MinDiscountLevel = 5;

        #endregion

        #region Fields and Properties

        public readonly BoolProperty Active = new BoolProperty();

        /// <summary>
        /// This int is cast to StaticDiscountTypeId in Refresh.
        /// </summary>
        public readonly IntProperty DiscountType = new IntProperty(-1);

        public readonly StringProperty PromoText = new StringProperty();

        public readonly StringProperty Timer = new StringProperty();

        public readonly StringProperty Value = new StringProperty();


        [CanBeNull]
        private Discount _discount;

        private StaticDiscountTypeId _typeId;

        #endregion

        protected override void OnEnabled()
        {
            this.DiscountType.OnChange += this.MarkAsDirty;
        }

        protected override void OnDisabled()
        {
            this.DiscountType.OnChange -= this.MarkAsDirty;
        }

        protected override void Subscribe(UserReadContext user)
        {
            this.Subscriber.EnableOnNormalized(user);
        }

        #region Methods

        protected override void Refresh(UserReadContext user)
        {
            this._typeId = (StaticDiscountTypeId)this.DiscountType.Value;
            this._discount = user.GlobalEvents.StaticDiscounts.Get(this._typeId);
            // Availability is computed before the null check, so a missing discount still sets
            // Active to false; the texts keep their previous values in that case.
            this.Active.Set(this.CheckDiscountAvailability(user));
            if (this._discount == null)
            {
                return;
            }

            this.PromoText.Set(Localizer.Instance.Localize(
                    "discount-ingame-text", this._discount.Event.GlobalEventStaticDiscountData.ActiveEventText, this._discount.Value));

            this.Value.Set(Localizer.Instance.Localize("discountValueFormat", this._discount.Value));
        }

        private bool CheckDiscountAvailability(UserReadContext user)
        {
            // Below level 5 no discount is active. The black market type also needs the level from
            // static data, while every other type needs only level 5.
            if (this._discount == null || user.Experience.Level < MinDiscountLevel)
            {
                return false;
            }

            switch (this._typeId)
            {
                case StaticDiscountTypeId.BlackMarket:
                    return
                        user.Experience.Level >= StaticData.Current.BlackMarketData.TroopsMinimalUserLevel;
            }

            return true;
        }

        #endregion

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (this._discount == null)
            {
                return;
            }

            // Remaining time is the expiry minus the normalized current time. A negative span
            // means the discount has ended, so the context is marked dirty instead of showing a
            // negative timer.
            TimeSpan time = this._discount.ExpirationTime - user.Normalization.Time;
            if (time.TotalSeconds >= 0)
            {
                this.Timer.Set(FormatHelper.GetDateTimeString(
                        time, DateFormatModes.Full));
            }
            else
            {
                this.MarkAsDirty();
            }
        }
    }
}

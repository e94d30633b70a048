/*
 * Shows one bluelight event as a selector item. The owner calls Set with the event id, the
 * bank-button flag and an expiry callback, and the base class then drives Subscribe and the two
 * refresh methods. Refresh reads the event's state from the user, stores its end time and fills
 * the points text, chest type and bonus id. RefreshOnNormalized counts down from that stored end
 * time. Once the time has passed, it stops the normalized updates and calls the expiry callback.
 */
using System;

using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Bluelight.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Tournaments;

namespace Assets.ViewModel.Base.Controls
{
    public class BlueLightItemContext : GlobalEventSelectorItemContext
    {
        private DateTime _expirationTime;

        private Action _expired;

        /// <summary>
        /// Holds -1 until Set supplies an event id; GetState is queried with whatever value is
        /// here.
        /// </summary>
        private long _eventId = -1;

        public readonly BoolProperty ShowBankButton = new BoolProperty();

        public readonly IntProperty ChestType = new IntProperty();

        public readonly IntProperty BonusId = new IntProperty();

        public readonly StringProperty Value = new StringProperty();

        public readonly StringProperty SecondString = new StringProperty();

        public void Set(long id, bool showBankButton, Action expired)
        {
            _eventId = id;
            _expired = expired;
            ShowBankButton.Set(showBankButton);
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized(user);
            Subscriber.Enable(user.Bluelight.OnChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            BluelightState bluelightState = user.Bluelight.GetState(_eventId);
            // When there is no state for this id, every property and the stored end time keep
            // their previous values.
            if (bluelightState == null)
            {
                return;
            }

            _expirationTime = bluelightState.EndTime;

            Value.Set(Localizer.Instance.Localize("controls-bluelight-coins", user.Bluelight.GetPointsToNextStep(bluelightState)));
            // Chest type is the bonus id's offset from the first bluelight bonus pack, so the
            // first pack gives 0.
            ChestType.Set((int)bluelightState.BonusId - (int)BlackMarketItemId.BluelightBonusPack1);
            BonusId.Set((int)bluelightState.BonusId);
            SecondString.Set(Localizer.Instance.Localize("controls-bluelight-receive"));
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            TimeSpan timeSpan = this._expirationTime - user.Normalization.Time;
            // A remaining span of exactly zero still shows a duration; only a negative span counts
            // as expired.
            if (timeSpan.TotalSeconds >= 0.0)
            {
                Duration.Set(FormatHelper.GetDateTimeString(timeSpan, DateFormatModes.ThreeValues, false, false, false, false));
            }
            else if (_expired != null)
            {
                // Normalized updates are disabled before the callback runs, so later ticks do not
                // reach this branch again.
                Subscriber.DisableOnNormalized();
                _expired();
            }
        }

        public void OnOpenBank()
        {
           AppViewModel.Forms.Open(FormType.BankForm, null);
        }
    }
}

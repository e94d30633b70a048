/*
 * Read-only view over the bluelight data held in the user's game data, with events for a state
 * being opened or changed. Every accessor checks HasData first and falls back to zero, an empty
 * sequence, null or -1 when the user has no bluelight data. The editable subclass builds on the
 * same BluelightData property. The two events are queued by the data classes and commands, not by
 * this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Bluelight.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Bluelight
{
    public abstract class BluelightWrapperReadOnly
    {
        public const double PointsPerDollar = 10;
        protected UserGameData GameData;

        public UserEvent<BluelightState> OnOpened = new UserEvent<BluelightState>("BluelightWrapper.OnOpened");
        public UserEvent<BluelightState> OnChanged = new UserEvent<BluelightState>("BluelightWrapper.OnChanged");

        protected BluelightWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
        }

        protected UserBluelightData BluelightData
        {
            get
            {
                return GameData.BluelightData;
            }
        }

        public bool HasData
        {
            get
            {
                return BluelightData != null;
            }
        }

        public double PointsOverflow
        {
            get
            {
                return !HasData ? 0d : BluelightData.PointsOverflow;
            }
        }

        public IEnumerable<BluelightState> States
        {
            get
            {
                // Returns the dictionary's live Values view, not a copy, so later edits to the
                // dictionary show through.
                return !HasData ? Enumerable.Empty<BluelightState>() : BluelightData.BluelightByEventIds.Values;
            }
        }

        public BluelightState GetState(long id)
        {
            if (!HasData)
            {
                return null;
            }

            BluelightState state;
            // TryGetValue leaves state null for an unknown id, so null covers both "no data" and
            // "no such id".
            BluelightData.BluelightByEventIds.TryGetValue(id, out state);
            return state;
        }

        public BluelightState GetActive()
        {
            // Picks the first state that is Active and whose EndTime is still after the game
            // data's normalization time; null when none qualifies.
            return States.FirstOrDefault(s => s.StateId == BluelightStateId.Active
                                              && s.EndTime > GameData.NormalizationTime);
        }

        public double GetPointsToNextStep(long id)
        {
            var state = GetState(id);
            if (state == null)
            {
                return -1;
            }

            // Points is cut to an int before subtracting: PointsRequired 100 and Points 37.8 give
            // 63, not 62.2. A missing state gives -1.
            return state.PointsRequired - (int)state.Points;
        }

        /// <summary>
        /// Same calculation for a state the caller already holds, without the dictionary lookup.
        /// </summary>
        public double GetPointsToNextStep(BluelightState state)
        {
            if (state == null)
            {
                return -1;
            }

            return state.PointsRequired - (int)state.Points;
        }

        public double GetPointByPrice(double price)
        {
            // The rate is looked up in the static currency table by the current deposit type, and
            // the product is rounded: price 4.99 at rate 10 gives 49.9, which rounds to 50.
            var rate = StaticData.Current.BluelightCurrencies2[AppModel.Payments.GetDepositType()];
            return Math.Round(price * rate);
        }
    }
}

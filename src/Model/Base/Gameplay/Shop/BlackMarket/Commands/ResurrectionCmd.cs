/*
 * Shared flow for resurrecting lost troops; each subclass chooses which losses lists it works on.
 * PreEdit subtracts the requested troops from the losses and delivers them to the sector or the
 * bunker, according to the BlackMarket feature setting. It then keeps the previous raw losses and
 * stores the trimmed list. Edit takes the losses and granted troops from the result, swapping
 * requested troops for granted ones where they differ, and applies tournament points. Undo removes
 * the requested troops from the same destination and restores the saved losses.
 */
namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands
{
    using Assets.Model.Base.Common.Analytics;
    using Assets.Model.Base.Common.Errors;
    using Assets.Model.Base.Gameplay.Common;
    using Assets.Model.Base.Gameplay.Quests.Data;
    using Assets.Model.Base.Gameplay.Troops;
    using Assets.Model.Base.Gameplay.Units;
    using Assets.Model.Base.Gameplay.Users;
    using Assets.Model.Base.Network.GameServer;
    using Json;
    using System;
    using System.Collections.Generic;

    public abstract class ResurrectionCmd : UserEditCmd<ResurrectionCmd.Input, ResurrectionCmd.Output>
    {
        /// <summary>
        /// Raw losses as they were before PreEdit wrote the trimmed list; Undo writes them back.
        /// </summary>
        private List<TroopsLosses> _prevLosses;

        /// <summary>
        /// GetLosses gives the list that PreEdit trims, while the raw pair reads and replaces the
        /// stored list.
        /// </summary>
        protected abstract List<TroopsLosses> GetLosses(UserReadContext user);
        protected abstract List<TroopsLosses> GetRawLosses(UserReadContext user);
        protected abstract void SetRawLosses(UserEditContext user, List<TroopsLosses> losses);

        protected ResurrectionCmd(string commandName, Troops troops)
        {
            EventCategory = EventCategory.Hospital;
            Init(commandName, new Input
            {
                Troops = troops
            });
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            //pre-remove troops from losses to increase troops count
            List<TroopsLosses> cachedLosses = GetLosses(user);
            foreach (KeyValuePair<int, long> pair in input.Troops.CountByType)
            {
                long count = pair.Value;

                // For each troop type, the requested count is taken from the loss entries starting
                // at the end and moving backwards. For example, 10 requested against entries
                // holding 9 and 4, with the 4 last, removes the type from the last entry and
                // leaves 3 in the other.
                for (int i = cachedLosses.Count - 1; i >= 0; i--)
                {
                    TroopsLosses losses = cachedLosses[i];
                    long losteCount;
                    if (!losses.Losses.CountByType.TryGetValue(pair.Key, out losteCount))
                        continue;

                    // Entries without this type are skipped. If all entries together hold less
                    // than requested, each is emptied of the type and the rest of the count goes
                    // unmatched without error.
                    long toRemove = Math.Min(losteCount, count);

                    if (losteCount == toRemove)
                        losses.Losses.CountByType.Remove(pair.Key);
                    else
                        losses.Losses.CountByType[pair.Key] -= toRemove;

                    // Stops as soon as the request is covered, so earlier entries keep their
                    // counts.
                    if (count == toRemove)
                        break;

                    count -= toRemove;
                }
            }
            
            if (AppModel.Settings.Features.BlackMarket.MoveTroopsToSector)
            {
                //move bought troops to sector
                user.Troops.AddTroops(input.Troops);
            }
            else
            {
                //move bought troops to bunker
                Unit bunker = user.Units.FindOrCreateInBunkerUnit();
                bunker.MergeTroopsPayload(input.Troops);
            }

            // The raw list is read before being replaced, so Undo can bring it back.
            _prevLosses = GetRawLosses(user);
            SetRawLosses(user, cachedLosses);
            user.Troops.OnLossesChanged.Enqueue();
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // The result's losses overwrite the local trimmed list outright.
            SetRawLosses(user, output.TroopsLosses);

            // If the server revived different troops, the requested ones are removed from the
            // destination PreEdit used and the granted ones are added there.
            if (!output.Troops.Equals(input.Troops))
            {
                if (AppModel.Settings.Features.BlackMarket.MoveTroopsToSector)
                {
                    user.Troops.RemoveTroops(input.Troops);
                    user.Troops.AddTroops(output.Troops);
                }
                else
                {
                    Unit bunker = user.Units.FindOrCreateInBunkerUnit();
                    bunker.TroopsPayload.Troops.RemoveTroops(input.Troops);
                    bunker.MergeTroopsPayload(output.Troops);
                }
            }

            user.Troops.OnLossesChanged.Enqueue();

            // Tournament points from the result are applied only here, not in PreEdit or on full
            // refresh.
            user.GlobalEvents.ApplyTournamentStatistics(output.TournamentUserPointsDiff);

            Notify(user, output.Troops);
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Output output)
        {
            // On a full refresh, only the notification is raised.
            Notify(user, input.Troops);
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            // Reads the setting again, so it must match its value at PreEdit for the troops to be
            // taken from the place they were put.
            if (AppModel.Settings.Features.BlackMarket.MoveTroopsToSector)
            {
                //return troops from sector back
                user.Troops.RemoveTroops(input.Troops);
            }
            else
            {
                //return troops from bunker back
                Unit bunker = user.Units.FindOrCreateInBunkerUnit();
                bunker.TroopsPayload.Troops.RemoveTroops(input.Troops);
            }

            SetRawLosses(user, _prevLosses);
            user.Troops.OnLossesChanged.Enqueue();

            return false;
        }

        private void Notify(UserEditContext user, Troops troops)
        {
            user.Notifications.HospitalTroopsResurrected();
        }

        public class Input
        {
            [Json("t")] //Troops
            public Troops Troops;

            /// <summary>
            /// The constructor never sets this field, so it stays false.
            /// </summary>
            [Json("d")] //Discount
            public bool UseDiscount;
        }

        public class Output
        {
            [Json("p")] //Price
            public Resources Price;

            [Json("t")] //Troops
            public Troops Troops;

            [Json("i")] //Dead troops
            public List<TroopsLosses> TroopsLosses;

            [Json("g")] //Tournament user points diff
            public List<TournamentStatistics> TournamentUserPointsDiff;
        }
    }
}

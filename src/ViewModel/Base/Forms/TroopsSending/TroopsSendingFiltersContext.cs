/*
 * Builds the list of troop-kind filter items for a sending order and wires each one to the form's
 * select and unselect callbacks. Set copies the delegates that OnSelectTroops and OnUnselectTroops
 * hold at that moment into every item, so assign them before calling Set; a later reassignment
 * doesn't reach existing items. Intelligence orders get Recon as their only filter, and any other
 * order gets every TroopsKindId value. Each item's existence flag comes from the troops
 * dictionary, and the form-level flag is the OR of them all.
 */
using System;
using System.Collections.Generic;

using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Forms.TroopsSending
{
    public class TroopsSendingFiltersContext : SimpleContext
    {
        public Action<TroopsKindId> OnSelectTroops;
        public Action<TroopsKindId> OnUnselectTroops;


        /// <summary>
        /// Computed once per type from the enum, so the non-intelligence list holds every
        /// TroopsKindId in the order Enum.GetValues returns them.
        /// </summary>
        private static readonly TroopsKindId[] AllFilters = (TroopsKindId[])Enum.GetValues(typeof(TroopsKindId));

        public readonly Collection<TroopsSendingFilterItemContext> Filters = new Collection<TroopsSendingFilterItemContext>();
        public readonly BoolProperty TroopsExistance                       = new BoolProperty();

        public void Set(TroopsOrderId orderId, Dictionary<int, long> allTroops)
        {
            // Callbacks on the previous items are cleared first, so items from the old list no
            // longer call into this form's handlers.
            if(Filters.Count > 0)
            {
                foreach(var context in Filters)
                {
                    context.OnSelectTroops   = null;
                    context.OnUnselectTroops = null;
                }
            }

            Filters.Set(orderId == TroopsOrderId.Intelligence ? new[] { TroopsKindId.Recon } : AllFilters);

            // This is combined on each pass, so the form-level flag is true if any filter in the
            // list has troops. With no filters it stays false.
            var performersExist = false;
            foreach(var context in Filters)
            {
                context.OnSelectTroops   = OnSelectTroops;
                context.OnUnselectTroops = OnUnselectTroops;
                // Checks the dictionary of all troops, keyed by int, for any troops of this item's
                // kind; the result also locks or unlocks the item through its own TroopsExistance.
                var kindExists           = TroopsKindIdFiltersHelper.CheckToopsTypeExistance(allTroops, context.KindId);
                performersExist         |= kindExists;
                context.TroopsExistance.Set(kindExists);
            }

            TroopsExistance.Set(performersExist);
        }

        /// <summary>
        /// Replays OnSelectTroops, in list order, for every item whose stored state is Selected.
        /// </summary>
        public void RefreshSelection(UserReadContext user)
        {
            foreach(var context in Filters)
            {
                context.Refresh();
            }
        }
    }
}

/*
 * Backs one troop-kind filter toggle. It holds the kind, whether troops of that kind exist, and a
 * three-way selection state kept as an int property for binding. SetSelection works out that
 * state, while OnClick and Refresh report back only through the OnSelectTroops and
 * OnUnselectTroops callbacks, which the owning list assigns. A click never changes the item's own
 * state: the visible state changes only when SetSelection is called again.
 */
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using System;

namespace Assets.ViewModel.Base.Forms.TroopsSending
{
    public class TroopsSendingFilterItemContext : SimpleContext, ISettableContext<TroopsKindId>
    {
        /// <summary>
        /// The int stored in SelectionStateid is this enum's ordinal, so Locked is 0, Unselected 1
        /// and Selected 2; reordering the members changes what bound views receive.
        /// </summary>
        private enum SelectionState { Locked, Unselected, Selected }

        public Action<TroopsKindId> OnSelectTroops;
        public Action<TroopsKindId> OnUnselectTroops;

        public readonly IntProperty SelectionStateid                       = new IntProperty();
        public readonly BoolProperty TroopsExistance                       = new BoolProperty();
        public readonly IntProperty FilterKindId                           = new IntProperty();

        public TroopsKindId KindId { get; private set; }

        public void Set(TroopsKindId filterKindId)
        {
            KindId = filterKindId;
            FilterKindId.Set((int)filterKindId);
        }

        public void SetSelection(bool val)
        {
            var state = SelectionState.Locked;
            // With no troops of this kind the item is Locked whatever val is, so
            // SetSelection(true) with TroopsExistance false stores 0.
            if(TroopsExistance)
                state = val ? SelectionState.Selected : SelectionState.Unselected;
            SelectionStateid.Set((int)state);
        }

        /// <summary>
        /// Re-raises OnSelectTroops only for an item already in the Selected state, so the owner
        /// can rebuild its selection; Locked and Unselected items do nothing.
        /// </summary>
        public void Refresh()
        {
            var selectedState = (SelectionState)SelectionStateid.Value;

            if(selectedState != SelectionState.Selected)
                return;

            if(OnSelectTroops != null)
                OnSelectTroops(KindId);
        }

        public void OnClick()
        {
            if(!TroopsExistance)
                return;

            var selectionState = (SelectionState)SelectionStateid.Value;
            // Any stored state other than Unselected, whether Selected or Locked, takes the
            // unselect branch.
            if(selectionState == SelectionState.Unselected)
            {
                if(OnSelectTroops != null)
                    OnSelectTroops(KindId);
            }
            else
            {
                if(OnUnselectTroops != null)
                    OnUnselectTroops(KindId);
            }
        }
    }
}

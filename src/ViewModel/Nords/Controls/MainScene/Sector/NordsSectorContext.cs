/*
 * Holds one building context per static slot in the Nords sector and handles camera moves between
 * them. Initialize creates and enables a NordsSectorBuildingContext for every slot in StaticData
 * and keys it by slot id. All later lookups, by slot or by scene object, read only that
 * dictionary. MoveToBuilding and MoveToSlot store a pending slot id and mark the context dirty, so
 * the next Refresh can raise MoveToSlotRequested. OnSectorMoveStarted clears all selectors, and
 * OnSectorMoveFinished selects the target building and resets the pending id. Refresh also
 * publishes the race of the user's character type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.ViewModel.Nords.Controls.MainScene.Sector.Buildings;

namespace Assets.ViewModel.Nords.Controls.MainScene.Sector
{
    public class NordsSectorContext : SectorContext
    {
        public readonly IntProperty Race = new IntProperty();
        private readonly Dictionary<int, SectorBuildingContext> _contexts = new Dictionary<int, SectorBuildingContext>();
        /// <summary>
        /// A value of -1 means no move is pending. Only OnSectorMoveFinished resets it, so every
        /// Refresh before then raises the request again.
        /// </summary>
        private int _moveToSlotId = -1;
        /// <summary>
        /// Backing delegate for MoveToSlotRequested, which lets Refresh check for handlers and
        /// invoke them directly.
        /// </summary>
        private Action<int> _moveRequested;

        public event Action<int> MoveToSlotRequested
        {
            add { _moveRequested += value; }
            remove { _moveRequested -= value; }
        }

        /// <summary>
        /// Returns null for slot ids that are not among the static slots instead of throwing.
        /// </summary>
        public SectorBuildingContext this[int slotId]
        {
            get
            {
                SectorBuildingContext ctx;
                return _contexts.TryGetValue(slotId, out ctx) ? ctx : null;
            }
        }
        protected override void Initialize(UserReadContext user)
        {
            base.Initialize(user);

            foreach (var i in StaticData.Current.SlotData.Slots)
            {
                var ctx = new NordsSectorBuildingContext();
                ctx.Set(i);
                // If the static data repeats a slot id, the later context overwrites the earlier
                // one in the dictionary.
                _contexts[i.Id] = ctx;
                ((IContext)ctx).Enable();
            }
        }

        protected override void Subscribe(UserReadContext user)
        {
            base.Subscribe(user);

            Subscriber.Enable(user.Character.OnCharacterChanged);
        }

        protected override void OnDisabled()
        {
            HideAllSelectors();
        }

        protected override void Refresh(UserReadContext user)
        {
            base.Refresh(user);

            // Only positive ids start a move, so slot 0 and the -1 sentinel are skipped. Nothing
            // is raised when no handler is attached.
            if (_moveToSlotId > 0 && _moveRequested != null)
                _moveRequested(_moveToSlotId);

            // If the character type id has no static entry, Race keeps its previous value.
            var info = StaticData.Current.CharacterData.Characters.FirstOrDefault(c => c.Id == user.Character.CharacterTypeId);
            if (info == null)
                return;

            Race.Set((int)info.CharacterRace);
        }

        protected override void EnableChildren()
        {
            foreach (IContext ctx in _contexts.Values)
                ctx.Enable();
        }

        protected override void DisableChildren()
        {
            foreach (IContext ctx in _contexts.Values)
                ctx.Disable();
        }

        protected override SectorBuildingContext GetTargetBuildingBySceneObject(long soId)
        {
            // SingleOrDefault returns null when no slot holds the building and throws if two slots
            // hold the same building id.
            return _contexts.Values.SingleOrDefault(sbc => sbc.Context != null && sbc.Context.Value != null && sbc.Context.Value.Building.Value != null && sbc.Context.Value.Building.Value.BuildingId == soId);
        }

        protected override SectorBuildingContext GetTargetBuildingBySlot(int slotId)
        {
            return this[slotId];
        }

        protected override IEnumerable<SectorBuildingContext> GetBuildings()
        {
            return _contexts.Values;
        }

        public override void MoveToBuilding(long soId)
        {
            var ctx = GetTargetBuildingBySceneObject(soId);

            if (ctx != null)
            {
                // The pending slot is read from the matched building's slot context, not from the
                // dictionary key.
                _moveToSlotId = ctx.Context.Value.Slot.Value.SlotId;
                MarkAsDirty();
            }
        }

        public override void MoveToSlot(int slotId)
        {
            // Unknown slot ids are ignored, so any move already pending stays unchanged.
            if (_contexts.ContainsKey(slotId))
            {
                _moveToSlotId = slotId;
                MarkAsDirty();
            }
        }

        public override void OnSectorMoveFinished()
        {
            // The pending id is cleared before the lookup, so a failed lookup still ends the move.
            // For example, with -1 pending the lookup fails and nothing is selected.
            var slot = _moveToSlotId;
            _moveToSlotId = -1;
            SectorBuildingContext target;
            if (!_contexts.TryGetValue(slot, out target))
                return;

            if (target.Context.Value != null)
                target.Context.Value.ToggleSelection(true);
        }

        public override void OnSectorMoveStarted()
        {
            HideAllSelectors();
        }

        public override void HideAllSelectors()
        {
            foreach (var ctx in GetBuildings())
            {
                if (ctx.Context.Value != null)
                    ctx.Context.Value.ToggleSelection(false);
            }
        }
    }
}

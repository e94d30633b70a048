/*
 * View model of one unit moving on the global map. Set stores the unit and marks the context
 * dirty; Refresh, which runs with a user read context and is also subscribed to unit state
 * changes, rebuilds a StaticState and a DynamicState from the unit and the map notes and publishes
 * them through the two properties. The target kind decides where the destination position and
 * level come from: the raid location list, the location notes or the user notes. The view opens
 * the unit menu popup with this context, and the menu's show buttons raise ShowInfo for the view
 * to move to one end of the way.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations.Mines;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
    /// <summary>
    /// A moving unit on the global map: what it is and where it goes (the static state) and which
    /// way it is moving (the dynamic state). Its menu is the unit menu popup.
    /// </summary>
    public class GlobalMapUnitContext : RefreshableContext, ISettableContext<Unit>, IKeyAdapter
    {
        /// <summary>
        /// Derived from the unit by GetUnitType.
        /// </summary>
        public enum UnitType
        {
            Army,
            Robbery,
            Intelligence,
            Reinforcement,
            Caravan,
            Return,
            Build
        }

        /// <summary>
        /// Chosen in Refresh from the unit's target fields.
        /// </summary>
        public enum MapTargetType
        {
            You,
            OtherUser,
            Location,
            Tower,
            RaidLocation
        }

        /// <summary>
        /// What the unit is and where its way runs; Refresh builds a new instance each time.
        /// </summary>
        public class StaticState
        {
            public UnitType UnitType;
            public TroopsOrderId TroopsOrderId;
            public MapTargetType TargetType;
            public MapPosStruct FromMapPos;
            public MapPosStruct ToMapPos;
            public Troops Troops;
            public MineKindId MineKindId;
            public RaidLocationTypeId RaidLocationTypeId;
            public bool IsStoryMission;
            public bool IsAttacking;
            public bool IsDefensiveRaidLocation;
        }

        /// <summary>
        /// The parts of the display that change while the unit moves: direction, target level and
        /// whether a raid target is destroyed.
        /// </summary>
        public class DynamicState
        {
            public bool IsForwardDirection;
            public int Level;
            public bool IsDestroyedRaidLocation;
        }

        public readonly Property<StaticState> CurrentStaticState = new Property<StaticState>();
        public readonly Property<DynamicState> CurrentDynamicState = new Property<DynamicState>();

        /// <summary>
        /// Asks the view to show one end of the unit's way and open the menu: true for the end
        /// the unit comes from, false for the end it heads to.
        /// </summary>
        public event Action<bool> ShowInfo;

        private Unit _unit;

        /// <summary>
        /// Item key for the IKeyAdapter interface; -1 when no unit is set.
        /// </summary>
        public long Key
        {
            get { return _unit == null ? -1 : _unit.UnitId; }
        }

        public long? UnitId
        {
            get { return _unit == null ? (long?) null : _unit.UnitId; }
        }

        public long? OwnerUserId
        {
            get { return _unit == null ? (long?) null : _unit.OwnerUserId; }
        }

        /// <summary>
        /// TargetUserId also carries raid location and location ids; for locations Refresh looks
        /// the note up under its negated value.
        /// </summary>
        public long TargetId
        {
            get { return _unit == null ? 0 : _unit.TargetUserId; }
        }

        public MapObjectTypeId TargetTypeId
        {
            get { return _unit == null ? MapObjectTypeId.UserOrLocation : _unit.TargetTypeId; }
        }

        public void Set(Unit value)
        {
            // A null unit is accepted; Refresh then keeps the states it published before.
            _unit = value;
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Units.OnUnitStateChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Without a unit both properties keep their last values.
            if (_unit == null)
                return;

            // TroopsPayload can be absent, e.g. for a caravan; the order is then None and Troops
            // null. FromMapPos is the owner's position, whatever the direction.
            var state = new StaticState
            {
                TroopsOrderId = _unit.TroopsPayload != null ? _unit.TroopsPayload.Order : TroopsOrderId.None,
                Troops = _unit.TroopsPayload != null ? _unit.TroopsPayload.Troops : null,
                FromMapPos = GetUserPos(_unit.OwnerUserId)
            };
            state.UnitType = GetUnitType(_unit);

            // The unit counts as moving forward until it has a moving-back state.
            var dynamicState = new DynamicState { IsForwardDirection = _unit.StateMovingBack == null };

            if (_unit.TargetTypeId == MapObjectTypeId.RaidLocation)
            {
                state.TargetType = MapTargetType.RaidLocation;
                // The list may be null; the location is matched by id. If it is not found,
                // ToMapPos stays (0, 0) and Level 0.
                var location = user.Raids.Locations == null ? null : user.Raids.Locations.FirstOrDefault(l => l.Id == _unit.TargetUserId);
                if (location != null)
                {
                    state.ToMapPos = new MapPosStruct(location.MapPos);
                    state.RaidLocationTypeId = location.TypeId;
                    state.IsStoryMission = location.StoryInfo != null;
                    state.IsAttacking = location.KindId == RaidLocationKindId.Attacking;
                    state.IsDefensiveRaidLocation = location.KindId == RaidLocationKindId.Defensive;
                    dynamicState.Level = location.Level;
                    dynamicState.IsDestroyedRaidLocation = location.Closed;
                }
            }
            else if (_unit.TargetIsLocation)
            {
                // Location notes are looked up with the negated TargetUserId.
                var note = AppModel.LocationNotes[-_unit.TargetUserId];
                // A missing note still gives Location, with the origin as position and level 0.
                state.TargetType = note != null && note.IsTower ? MapTargetType.Tower : MapTargetType.Location;
                if (note != null)
                {
                    state.ToMapPos = new MapPosStruct(note.MapPos);
                    if (note.IsTower)
                    {
                        dynamicState.Level = note.TowerInfo.Level;
                    }
                    else if (note.IsMine)
                    {
                        // A mine's level and kind come from the static mine type, not from the
                        // note; an unknown type leaves both at their defaults.
                        var mineType = StaticData.Current.MineData.GetMineType(note.MineInfo.TypeId);
                        if (mineType != null)
                        {
                            state.MineKindId = mineType.Kind;
                            dynamicState.Level = mineType.Level;
                        }
                    }
                }
            }
            else
            {
                // Any user target other than the current user is OtherUser.
                state.TargetType = _unit.TargetUserId == AppModel.UserId ? MapTargetType.You : MapTargetType.OtherUser;
                state.ToMapPos = GetUserPos(_unit.TargetUserId);
            }

            CurrentStaticState.Set(state);
            CurrentDynamicState.Set(dynamicState);
        }

        public void OpenMenu()
        {
            // The popup receives this context as its data.
            AppViewModel.Popups.Open(PopupType.GlobalMapUnitMenuPopup, this);
        }

        /// <summary>
        /// Shows the end the unit is heading to.
        /// </summary>
        public void OnShowTarget()
        {
            RaiseShowInfo(false);
        }

        /// <summary>
        /// Shows the other end of the unit's way.
        /// </summary>
        public void OnShowEnemy()
        {
            RaiseShowInfo(true);
        }

        private void RaiseShowInfo(bool left)
        {
            // With no handler attached the request is dropped.
            if (ShowInfo != null)
                ShowInfo(left);
        }

        private static MapPosStruct GetUserPos(long userId)
        {
            var note = AppModel.UserNotes[userId];
            // An unknown user gives the origin (0, 0).
            return note == null ? new MapPosStruct() : new MapPosStruct(note.MapPos);
        }

        private static UnitType GetUnitType(Unit unit)
        {
            // The checks go in priority order: a trading payload wins over a moving-back state,
            // which wins over the troops order, so a returning caravan is still Caravan.
            if (unit.TradingPayload != null)
                return UnitType.Caravan;

            if (unit.StateMovingBack != null)
                return UnitType.Return;

            // Orders with no case of their own, and units without troops, count as Army; the
            // Return order maps to Return like a moving-back state.
            switch (unit.TroopsPayload == null ? TroopsOrderId.None : unit.TroopsPayload.Order)
            {
                case TroopsOrderId.Robbery:
                    return UnitType.Robbery;
                case TroopsOrderId.Intelligence:
                    return UnitType.Intelligence;
                case TroopsOrderId.Reinforcement:
                    return UnitType.Reinforcement;
                case TroopsOrderId.Occupation:
                    return UnitType.Build;
                case TroopsOrderId.Return:
                    return UnitType.Return;
                default:
                    return UnitType.Army;
            }
        }
    }
}

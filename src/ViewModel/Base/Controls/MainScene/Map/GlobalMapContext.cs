/*
 * Backs the global map view in two modes, normal and towers, each with its own position and
 * visible rectangle. It fills observable sets of sectors, locations, tower locations, raids and
 * moving units. A change to either rectangle calls RefreshMap, which requests map data for the
 * active mode's rectangle. While a request runs, further calls only set a dirty flag, and the
 * finish handler then sends one more request. Success handlers replace the sets from the response,
 * and button handlers move positions, open forms or flip the mode, copying the position so both
 * modes show the same spot.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.MailFriends;

namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
    public class GlobalMapContext : RefreshableContext
    {
        /// <summary>
        /// Selects which position, rectangle and request RefreshMap uses.
        /// </summary>
        public enum GlobalMapStates
        {
            Normal,
            Towers
        }

        #region fields

        /// <summary>
        /// True between a map command's start and finish; while true, RefreshMap defers by marking
        /// the map dirty.
        /// </summary>
        public readonly BoolProperty CommandExecuting = new BoolProperty();
        public readonly BoolProperty GlobalMapBusy = new BoolProperty();
        public readonly GlobalMapSquadAmountContext SquadAmount = new GlobalMapSquadAmountContext();
        /// <summary>
        /// Go-to coordinate input; submitting it calls GoToPosition, wired in the constructor.
        /// </summary>
        public readonly MapPosContext MapPosInputContext;
        /// <summary>
        /// Positions for normal and tower mode; a change to either re-derives MapCoordinates from
        /// the active mode.
        /// </summary>
        public readonly MapPosProperty CurrentPosition = new MapPosProperty();
        public readonly MapPosProperty CurrentTowersPosition = new MapPosProperty();
        public readonly MapPosProperty UserPosition = new MapPosProperty();
        /// <summary>
        /// Visible area per mode; a change to either one triggers RefreshMap, which skips a
        /// rectangle whose area is zero or less.
        /// </summary>
        public readonly MapRectProperty CurrentRect = new MapRectProperty();
        public readonly MapRectProperty CurrentTowersRect = new MapRectProperty();
        public readonly IntProperty MinCoordValue = new IntProperty(-50000);
        public readonly IntProperty MaxCoordValue = new IntProperty(50000);
        public readonly Property<GlobalMapStates> GlobalMapMode = new Property<GlobalMapStates>(GlobalMapStates.Normal);
        public readonly ObservableSet<GlobalMapSectorContext, UserNote> Sectors;
        public readonly ObservableSet<GlobalMapLocationContext, LocationNote> Locations;
        public readonly ObservableSet<GlobalMapTowerLocationContext, LocationNote> TowerLocations;
        public readonly ObservableSet<GlobalMapRaidLocationContext, RaidLocation> Raids;
        public readonly ObservableSet<GlobalMapUnitContext, Unit> Units;
        /// <summary>
        /// Mirror of the active mode's position, kept by OnChangeCurrentPosition.
        /// </summary>
        public readonly MapPosProperty MapCoordinates = new MapPosProperty();
        public readonly StringProperty RadarLabel = new StringProperty();

        /// <summary>
        /// When set, the view zooms the tower map out to its maximum after a position update in
        /// tower mode. False by default.
        /// </summary>
        public bool NeedMaxCameraZoom;
        /// <summary>
        /// Set when RefreshMap is called during a running command; FinishHandler clears it and
        /// refreshes once, so a burst of rectangle changes costs one extra request.
        /// </summary>
        bool _mapDirty;
        /// <summary>
        /// User position seen by the last Refresh; null until the first one.
        /// </summary>
        private MapPos _mapPosition;

        #endregion

        public GlobalMapContext()
        {
            // Entries are matched by note Id, or by UnitId for units.
            Sectors = new ObservableSet<GlobalMapSectorContext, UserNote>(n => n.Id);
            Locations = new ObservableSet<GlobalMapLocationContext, LocationNote>(n => n.Id);
            TowerLocations = new ObservableSet<GlobalMapTowerLocationContext, LocationNote>(n => n.Id);
            Raids = new ObservableSet<GlobalMapRaidLocationContext, RaidLocation>(n => n.Id);
            Units = new ObservableSet<GlobalMapUnitContext, Unit>(n => n.UnitId);

            MapPosInputContext = new MapPosContext().Set(GoToPosition);

            // Both rectangles trigger RefreshMap whatever the mode; RefreshMap itself picks the
            // active mode's rectangle.
            CurrentRect.OnChange += RefreshMap;
            CurrentTowersRect.OnChange += RefreshMap;

            CurrentPosition.OnChange += OnChangeCurrentPosition;
            CurrentTowersPosition.OnChange += OnChangeCurrentPosition;
        }

        /// <summary>
        /// Raised after a towers response is applied, and only while the map is still in tower
        /// mode.
        /// </summary>
        public event Action<GetTowersMapCmd> TowersLocationUpdated;

        /// <summary>
        /// Routes a position to the active mode only: in Towers mode, (10, 20) moves
        /// CurrentTowersPosition and leaves CurrentPosition as it is.
        /// </summary>
        public void SetPosition(MapPosStruct pos)
        {
            if (GlobalMapMode.Value == GlobalMapStates.Normal)
                CurrentPosition.Set(pos);
            else
                CurrentTowersPosition.Set(pos);
        }

        /// <summary>
        /// Empties the five sets only; positions, rectangles and mode keep their values.
        /// </summary>
        public void Clear()
        {
            Sectors.Clear();
            Locations.Clear();
            TowerLocations.Clear();
            Raids.Clear();
            Units.Clear();
        }

        #region Overridden

        /// <summary>
        /// Requests the map after re-enabling, because RefreshMap does nothing while the context is
        /// disabled.
        /// </summary>
        protected override void OnEnabled()
        {
            Sectors.EnableChildren();
            Locations.EnableChildren();
            TowerLocations.EnableChildren();
            Raids.EnableChildren();
            Units.EnableChildren();

            RefreshMap();
        }

        /// <summary>
        /// Closes every global-map popup so no menu stays open after the map is disabled.
        /// </summary>
        protected override void OnDisabled()
        {
            Sectors.DisableChildren();
            Locations.DisableChildren();
            TowerLocations.DisableChildren();
            Raids.DisableChildren();
            Units.DisableChildren();

            HideAllMenus();
        }

        protected override void Initialize(UserReadContext user)
        {
            // Seeds Sectors from the notes stored under the current user's id, ahead of any map
            // response.
            Sectors.Set(AppModel.UserNotes[AppModel.UserId].ToEnumerbale());

            var type = StaticData.GetObjectType(BuildingTypeId.BuildingIdIndustrialRadar);
            if (type != null)
                RadarLabel.Set(type.Name);
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Raids.LocationsChanged);

            Subscriber.Enable(user.Units.OnUnitStateChanged);
            Subscriber.Enable(user.Units.OnUnitRemoved);

            Subscriber.Enable(user.Units.OnMapPosChanged);
        }

        /// <summary>
        /// Updates the user position, raids and moving units on every refresh, but requests the map
        /// only when the user's position has changed.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            UserPosition.Set(user.MapPos);
            FillRaidLocations(user);
            FillUnits(user);


            // Null on the first pass, so the first refresh always requests the map.
            if (_mapPosition == null || !_mapPosition.Equals(user.MapPos))
            {
                RefreshMap();
                _mapPosition = user.MapPos;
            }
        }

        public void RefreshMap()
        {
            if (!AppModel.IsActive) return;
            if (!Enabled) return;

            // A request is running or one is already deferred, so mark the map dirty instead of
            // sending a second request.
            if (_mapDirty || CommandExecuting.Value)
                _mapDirty = true;
            else
            {
                if (GlobalMapMode.Value == GlobalMapStates.Normal)
                {
                    if (CurrentRect.Value.Square() <= 0)
                        return;

                    MapRect mapRect = CurrentRect.GetRect();

                    var cmd = new GetMapCmd(mapRect);
                    // OnCmdRequest is registered as the request-start callback and fills Sectors
                    // from local notes for the rectangle before the response arrives.
                    cmd.IfRequestStart(OnCmdRequest)
                        .IfStarting(StartHandler)
                        .IfOk(OKHandler)
                        .IfFinished(FinishHandler)
                        .Execute();

                    // Raids come from local user data filtered by CurrentRect, so they update
                    // without waiting for the server.
                    using (UserReadContext user = AppModel.ReadUser())
                    {
                        FillRaidLocations(user);
                    }
                }
                else if (GlobalMapMode.Value == GlobalMapStates.Towers)
                {
                    // Tower mode registers no request-start handler and does not refresh raids; a
                    // zero-area tower rectangle sends nothing and sets no dirty flag.
                    if (CurrentTowersRect.Value.Square() > 0)
                    {
                        var cmd = new GetTowersMapCmd(CurrentTowersRect.GetRect());

                        cmd.IfStarting(StartHandler)
                            .IfOk(OKTowersHandler)
                            .IfFinished(FinishHandler)
                            .Execute();
                    }
                }
            }
        }

        /// <summary>
        /// Filters by CurrentRect even in tower mode.
        /// </summary>
        private void FillRaidLocations(UserReadContext user)
        {
            Raids.Set(
                user.Raids.FilterLocations(
                    CurrentRect));
        }

        private void FillUnits(UserReadContext user)
        {
            var units = user.Units.GetUnits(UnitFilterTypeId.Any, UnitFilterStateId.Moving,
                UnitFilterOwnerId.Any, Model.Base.Gameplay.Troops.TroopsOrderId.All);

            // Keeps units with a target user that either carry troops under any order except
            // Bunker or carry trade cargo. For example, a unit targeting user 5 with Bunker troops
            // and no trading payload is dropped.
            var tradeCaravans = from unit in units
                                where unit.TargetUserId != 0
                                      && (unit.TroopsPayload != null
                                         && unit.TroopsPayload.Order != Model.Base.Gameplay.Troops.TroopsOrderId.Bunker ||
                                         unit.TradingPayload != null)
                                select unit;
            Units.Set(tradeCaravans);
        }

        #endregion

        #region Handlers

        void StartHandler(WrapperCmd<MapOutput> c)
        {
            CommandExecuting.Set(true);
        }

        /// <summary>
        /// Clears the busy flag and then the dirty flag before refreshing, so RefreshMap sends a
        /// real request instead of deferring again.
        /// </summary>
        void FinishHandler(WrapperCmd<MapOutput> c)
        {
            CommandExecuting.Set(false);

            if (_mapDirty)
            {
                _mapDirty = false;
                RefreshMap();
            }
        }

        /// <summary>
        /// Shows local notes inside the requested rectangle, one per map position through the
        /// comparer, until the response replaces them.
        /// </summary>
        void OnCmdRequest(MapCmd c)
        {
            var notes = AppModel.UserNotes.GetByMapRect(c.Rect);
            Sectors.Set(notes.Distinct(new GlobalMapSectorsHelper.UserNoteMapPosComparer()));
        }

        /// <summary>
        /// Replaces all three sets from the response: a null list gives null, entries without a
        /// MapPos are dropped, and sectors are deduplicated by map position.
        /// </summary>
        void OKHandler(WrapperCmd<MapOutput> c)
        {
            Sectors.Set(c.Dto.UserNotes == null
                ? null
                : c.Dto.UserNotes.Where(un => un.MapPos != null).Distinct(new GlobalMapSectorsHelper.UserNoteMapPosComparer()));
            Locations.Set(c.Dto.LocationNotes == null
                ? null
                : c.Dto.LocationNotes.Where(ln => ln.MapPos != null && ln.IsMine));
            TowerLocations.Set(c.Dto.LocationNotes == null
                ? null
                : c.Dto.LocationNotes.Where(ln => ln.MapPos != null && ln.IsTower));
        }

        void OKTowersHandler(WrapperCmd<MapOutput> c)
        {
            // Drops the response if the map was switched back to normal mode while the request
            // ran.
            if (GlobalMapMode.Value != GlobalMapStates.Towers) return;

            var pointsOfInterest = c.Dto.LocationNotes != null
                ? c.Dto.LocationNotes.Where(ln => ln.MapPos != null && ln.IsTower).ToList()
                : null;

            TowerLocations.Set(pointsOfInterest);

            if (TowersLocationUpdated != null)
                TowersLocationUpdated((GetTowersMapCmd)c);
        }

        #endregion

        private void OnChangeCurrentPosition()
        {
            MapCoordinates.Set(GlobalMapMode.Value == GlobalMapStates.Normal
                ? CurrentPosition.Value
                : CurrentTowersPosition.Value);
        }

        /// <summary>
        /// Moves both modes to the user's own position and does nothing if the user has none.
        /// </summary>
        public void OnGoHomeClick()
        {
            MapPos pos;
            using (UserReadContext user = AppModel.ReadUser())
            {
                pos = user.MapPos;
            }
            if (pos == null) return;
            CurrentPosition.Set(pos);
            CurrentTowersPosition.Set(pos);
        }

        public void OnGoToDemoUserClick()
        {
            // Changes only the normal-mode position, whichever mode is active.
            CurrentPosition.Set(default(MapPosStruct));
        }

        public void OnNotes()
        {
            if (!AppModel.IsActive) return;
            AppViewModel.Forms.Open(
                FormType.MailFriendsForm,
                new MailFriendsContext.State {FilterType = MailFriendsContext.FriendsFilterType.All});
        }

        public void OnGoToButtonClick()
        {
            MapPosInputContext.OnShowHide();
        }

        public void OnRadarButtonClick()
        {
            if (!AppModel.IsActive) return;
            AppViewModel.Forms.Open(FormType.RadarForm);
        }

        public void OnSwitchModeClick()
        {
            InvertMapMode();
        }

        /// <summary>
        /// Flips the mode in either direction, then opens the map.
        /// </summary>
        public void OnGoMapOwnSector()
        {
            InvertMapMode();
            AppViewModel.MainScene.OpenMap();
        }

        /// <summary>
        /// Copies the position into the target mode before switching, so the map stays on the same
        /// spot.
        /// </summary>
        public void InvertMapMode()
        {
            switch (GlobalMapMode.Value)
            {
                case GlobalMapStates.Normal:
                    CurrentTowersPosition.Set(CurrentPosition.Value);
                    GlobalMapMode.Set(GlobalMapStates.Towers);

                    using (UserReadContext user = AppModel.ReadUser())
                    {
                        // Opening the towers map reports a client-side quest completion.
                        QuestCompletionByClient.TryComplete(user,
                            QuestCompletionByClientCode.OpenTowersMap);
                    }

                    break;
                case GlobalMapStates.Towers:
                    // Clears tower markers on leaving tower mode; only a towers response fills
                    // them again.
                    TowerLocations.Set(null);
                    CurrentPosition.Set(CurrentTowersPosition.Value);
                    GlobalMapMode.Set(GlobalMapStates.Normal);
                    break;
            }
        }

        public void HideAllMenus()
        {
            foreach (PopupType type in PopupTypesHelper.GlobalMapPopupTypes)
                AppViewModel.Popups.Close(type);
        }

        private void GoToPosition(int x, int y)
        {
            SetPosition(new MapPosStruct(x, y));
        }
    }
}

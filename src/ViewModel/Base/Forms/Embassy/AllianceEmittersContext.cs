/*
 * Builds the emitters list for one alliance, chosen by `State.AllianceId`. For the user's own
 * alliance it uses full location data for the occupied towers and sorts them by the user's troop
 * capacity, then tower level, then id. For any other alliance it uses cached location notes whose
 * tower that alliance occupies, sorted by level, then id. Refresh runs on location changes. A
 * dirty flag, set on enable and on an alliance switch, starts one `GetOwnLocationsCmd`. That
 * command calls `MarkAsDirty` when it finishes. A later Refresh then finds the flag already
 * cleared and builds from the cached locations. While the command is loading, Refresh leaves every
 * property untouched.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Emitters;


namespace Assets.ViewModel.Base.Forms.Embassy
{
    public abstract class AllianceEmittersContext : FormContext<AllianceEmittersContext.State>
    {
        public readonly Collection<EmittersListItemContext> Emitters = new Collection<EmittersListItemContext>();
        public readonly BoolProperty IsLoading = new BoolProperty();
        public readonly BoolProperty EnemyNotHasEmitters = new BoolProperty();
        public readonly BoolProperty ShowList = new BoolProperty();
        public readonly BoolProperty ShowNewbieInfo = new BoolProperty();
        /// <summary>
        /// True when the own-alliance branch should request fresh tower locations before building.
        /// It is set on enable and when the alliance id changes. It is cleared when the request is
        /// sent or when the foreign branch runs.
        /// </summary>
        private bool _isDirty;
        /// <summary>
        /// Alliance id seen by the previous Refresh; used to detect that the state now points at a
        /// different alliance.
        /// </summary>
        private long _lastAllianceId;


        protected AllianceEmittersContext()
        {
        }


        protected override void Subscribe(UserReadContext user)
        {
            // Location changes trigger Refresh, so the list follows newly cached locations.
            Subscriber.Enable(user.Locations.LocationsChanged);
        }


        protected override void OnEnabled()
        {
            _isDirty = true;
        }


        protected override void Refresh(UserReadContext user)
        {
            // Skip until the fetch started below finishes; its completion handler calls
            // `MarkAsDirty` for another pass.
            if (IsLoading) {
                return;
            }

            // Empty the list on an alliance switch. `Set2` is only called with at least one entry,
            // so without this the previous alliance's items would stay visible when the new one
            // has none.
            if (_lastAllianceId != CurrentState.AllianceId) {
                Emitters.Set(null);
                _isDirty = true;
            }
            _lastAllianceId = CurrentState.AllianceId;

            // The own alliance uses live tower ids and full locations; every other alliance falls
            // through to the cached notes below.
            if (user.Alliance.HasAlliance && CurrentState.AllianceId == user.Alliance.UserAllianceId) {
                if (_isDirty) {
                    _isDirty = false;

                    var myTowerIds = user.Alliance.Towers.OccupiedTowerIds;
                    // With no occupied towers nothing is fetched. The filter below then yields an
                    // empty list, and newbie info is shown.
                    if (myTowerIds != null && myTowerIds.Count > 0) {
                        var getLocationsCmd = new GetOwnLocationsCmd(myTowerIds);
                        getLocationsCmd.IfStarting(cmd => IsLoading.Set(true))
                            .IfFinished(cmd => {
                                            IsLoading.Set(false);
                                            MarkAsDirty();
                                        })
                            .Execute();
                        // Returns without touching the list or flags; they are rebuilt on the pass
                        // after the fetch finishes.
                        return;
                    }
                }

                List<Location> locations = user.Locations.CachedLocations;

                var myTowerOwnedLocations = locations
                    .Where(location => {
                                       // Tower ids are read per location; when they are null, no
                                       // location matches.
                                       var myTowerIds = user.Alliance.Towers.OccupiedTowerIds;
                                       return location.GameData.TowerData != null
                                              && myTowerIds != null && myTowerIds.Contains(location.Id);
                                   })
                    .ToList();

                if (myTowerOwnedLocations != null && myTowerOwnedLocations.Count > 0) {
                    // Most of the user's troop capacity first, then higher tower level, then lower
                    // id. Example: A and B both hold 300 capacity, A is level 2 and B is level 5,
                    // so B comes first.
                    myTowerOwnedLocations.Sort((location, location1) => {
                                                   long myTroops1 = GetMyTroops(location, user.Id);
                                                   long myTroops2 = GetMyTroops(location1, user.Id);
                                                   int res = myTroops2.CompareTo(myTroops1);
                                                   if (res != 0) {
                                                       return res;
                                                   }
                                                   int res1 = location1.GameData.TowerData.Level
                                                       .CompareTo(location.GameData.TowerData.Level);
                                                   return res1 == 0 ? location.Id.CompareTo(location1.Id)
                                                              : res1;
                                               });
                    // Only reached with a non-empty list, so an empty result keeps whatever the
                    // list held after the alliance-switch clear.
                    Emitters.Set2(user, myTowerOwnedLocations);
                }

                ShowList.Set(user.Alliance.Towers != null
                             && myTowerOwnedLocations != null
                             && myTowerOwnedLocations.Count > 0);
                // When the user's alliance has nothing to list, newbie info takes the list's
                // place.
                ShowNewbieInfo.Set(!ShowList);
                EnemyNotHasEmitters.Set(false);

                return;
            }

            // No fetch is made for another alliance, so the flag is cleared and only
            // already-cached notes are read.
            _isDirty = false;

            // Keeps notes that carry tower info and whose occupant is the viewed alliance.
            var occupiedTowerNotesList = AppModel.LocationNotes.Get(l => l.TowerInfo != null
                                                                         && l.OccupantAllianceId
                                                                         == CurrentState.AllianceId);

            ShowList.Set(occupiedTowerNotesList.Count > 0);
            // An empty result for another alliance shows the "has no emitters" state rather than
            // newbie info.
            EnemyNotHasEmitters.Set(!ShowList);
            ShowNewbieInfo.Set(false);

            if (occupiedTowerNotesList.Count > 0) {
                // Higher tower level first; equal levels fall back to ascending id.
                occupiedTowerNotesList.Sort((l1, l2) => {
                                                       int res = l2.TowerInfo.Level.CompareTo(l1.TowerInfo.Level);
                                                       return res == 0 ? l1.Id.CompareTo(l2.Id) : res;
                                                   });

                Emitters.Set2(occupiedTowerNotesList);
            }
        }


        /// <summary>
        /// Sums troop capacity over units at the location that belong to `userId` and carry troops.
        /// For example, two own units of 100 and 50 plus one foreign unit give 150; no own units
        /// give 0.
        /// </summary>
        private static long GetMyTroops(Location location, long userId)
        {
            var myCapacity = 0L;
            foreach (Unit unit in location.GameData.WorldData.Units) {
                if (unit.OwnerUserId == userId && unit.TroopsPayload != null) {
                    myCapacity += unit.TroopsPayload.Troops.Capacity();
                }
            }
            return myCapacity;
        }


        public class State
        {
            public long AllianceId;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Misc;
using UnityEngine;

namespace Assets.Model.Base.Gameplay.Locations.Notes {
    public class LocationNoteManager : NoteManager<long, LocationNote> {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void UpdateAllianceOwner(IEnumerable<long> ids, long allianceId) {
            lock (Notes)
                foreach (var id in ids) {
                    var note = this[id];
                    if (note == null) {
                        Log.WarnFormat("Tower note does not finded [id: {0}]", id);
                        continue;
                    }

                    note.OccupantAllianceId = allianceId;
                    PostUpdate(id);
                }
        }

        public void Update(Location location) {
            lock (Notes) {
                var note = this[location.Id];
                if (note == null) return;

                note.Update(location);
            }
        }

        private static DateTime GetMineStopTime(LocationNote location) {
            if (location.MineInfo == null) throw new ArgumentException("location is not Mine");
            return location.MineInfo.TimeFound + TimeSpan.FromDays(location.MineInfo.TimeToLiveDays);
        }

        public Dictionary<int, List<long>> GetLocationIdsBySegment(ICollection<long> ids) {
            if (ids == null || ids.Count == 0) return null;

            var locationsPerSegment = new Dictionary<int, List<long>>();
            foreach (var locationId in ids) {
                var segmentId = GetMineById(locationId).SegmentId;

                List<long> locations;
                if (!locationsPerSegment.TryGetValue(segmentId, out locations))
                    locationsPerSegment.Add(segmentId, locations = new List<long>());

                locations.Add(locationId);
            }
            return locationsPerSegment;
        }

        public LocationNote GetMineById(long locationId) {
            LocationNote note;
            lock (Notes) {
                Notes.TryGetValue(locationId, out note);
            }
            if (note == null)
                note = new LocationNote {
                    Id = locationId,
                    Name = string.Empty
                };
            if (note.TowerInfo == null && note.MineInfo == null)
                note.MineInfo = new LocationNoteMineData {
                    TypeId = -1
                };
            return note;
        }

        public List<LocationNote> GetByIds(IEnumerable<long> locationIds) {
            if (locationIds == null) return null;

            List<LocationNote> result;
            lock (Notes)
                result = Notes.Values.Where(note => locationIds.Contains(note.Id)).ToList();

            return result;
        }

        public List<LocationNote> GetByMapRect(MapRect rect) {
            var result = new List<LocationNote>();
            DateTime now;
            int level;
            using (var user = AppModel.ReadUserOrUseCurrent()) {
                now = user.Normalization.Time;
                level = user.Experience.Level;
            }

            lock (Notes) {
                foreach (var note in Notes.Values) {
                    if (note.IsMine && !ValidateMine(note, now, level)) continue;

                    var position = note.MapPos;
                    if (position != null &&
                        rect.X1 <= position.X && position.X <= rect.X2 &&
                        rect.Y1 <= position.Y && position.Y <= rect.Y2) {
                        result.Add(note);
                    }
                }
            }
            return result;
        }

        public List<LocationNote> GetAvailableMines() {
            DateTime now;
            int level;
            long[] radarLocationsIds = null;
            using (var user = AppModel.ReadUserOrUseCurrent()) {
                now = user.Normalization.Time;
                level = user.Experience.Level;
                if (user.Locations.CachedRadarLocationsIds != null)
                    radarLocationsIds = user.Locations.CachedRadarLocationsIds.ToArray();
            }

            var result = new List<LocationNote>();
            if (radarLocationsIds == null) return result;

            lock (Notes) {
                foreach (var locationId in radarLocationsIds) {
                    var note = this[locationId];
                    if (note == null) continue;

                    if (!note.IsMine || !ValidateMine(note, now, level))
                        continue;

                    result.Add(note);
                }
            }
            return result;
        }

        private static bool ValidateMine(LocationNote note, DateTime now, int level) {
            var stopTime = GetMineStopTime(note);
            if (now >= stopTime)
                return false;

            if (note.MineInfo.AttackersMinimalLevel != null && note.MineInfo.AttackersMinimalLevel > level)
                return false;

            if (note.MineInfo.AttackersMaximalLevel != null && note.MineInfo.AttackersMaximalLevel < level)
                return note.OccupantUserId != null && note.OccupantUserId == AppModel.UserId;

            return true;
        }

        public List<LocationNote> GetTowersByMapRect(MapRect rect) {
            var result = new List<LocationNote>();

            lock (Notes) {
                foreach (var note in Notes.Values) {
                    if (!note.IsTower) continue;

                    var position = note.MapPos;
                    if (position != null &&
                        rect.X1 <= position.X && position.X <= rect.X2 &&
                        rect.Y1 <= position.Y && position.Y <= rect.Y2) {
                        result.Add(note);
                    }
                }
            }
            return result;
        }

        public double GetMineResourcePerHour(LocationNote locationNote) {
            return locationNote.MineInfo.ResourceTotal / locationNote.MineInfo.TimeToLiveDays / 24;
        }

        public TimeSpan? GetLeftMineStopTime(LocationNote locationNote) {
            return GetMineStopTime(locationNote) - AppModel.ServerTime.UtcNow;
        }

        public double GetMineRemainingResources(LocationNote location) {
            var now = AppModel.ServerTime.UtcNow;
            var stopTime = GetMineStopTime(location);
            if (stopTime <= now) return 0;

            var hours = (stopTime - now).TotalHours;
            var production = GetMineResourcePerHour(location);
            return hours * production;
        }
    }
}

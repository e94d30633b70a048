/*
 * Brings a user's state forward to a target time. In Full mode it repeatedly takes the earliest
 * due event, moves the normalization time to it and lets the event process the interval since the
 * previous time; a final event covers the rest. Light mode skips the loop and projects resources
 * in one step. On entering Light mode, time, resources and local storages are saved, and switching
 * back to Full restores them. Mode and this snapshot are static and shared.
 */
using System;
using System.Collections.Generic;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.Model.Base.Gameplay.Normalization
{
    public static class Normalizer
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Normalizer));
        public static NormalizationMode Mode { get; private set; }

        #region Full to light normalization

        private static DateTime _fullModeNormalizationTime;
        private static Resources _fullModeUserAccountResources;
        private static List<SavedStorage> _localStorages = new List<SavedStorage>();

        /// <summary>
        /// Does nothing if the mode is unchanged. When restoreResources is false, entering Full
        /// mode keeps the progress made in Light mode.
        /// </summary>
        public static void SetMode(UserEditContext user, NormalizationMode mode, bool restoreResources = true)
        {
            if (Mode == mode)
                return;
            Mode = mode;

            if (mode == NormalizationMode.Light)
            {
                Save(user);
            }
            else
            {
                if (restoreResources)
                {
                    Restore(user);
                }
            }

            Log.InfoFormat("{0} normalization mode set [Time: {1}, Resources: {2}]", mode, _fullModeNormalizationTime, _fullModeUserAccountResources.ToShortString());
        }

        private static void Save(UserEditContext user)
        {
            _fullModeNormalizationTime = user.Normalization.Time;
            _fullModeUserAccountResources = user.Resources.Raw.Clone();

            if (!AppModel.Settings.Features.LocalStorage.Enabled) return;

            _localStorages.Clear();
            // Only buildings whose current level defines a storage limit are recorded, and the
            // list is rebuilt on each save.
            foreach (var building in user.Sector.GetActiveBuildings())
            {
                var levelInfo = building.Type.BuildingInfo.GetLevelInfo(building.Level);
                if (levelInfo.LocalStorageLimit != null)
                {
                    _localStorages.Add(new SavedStorage(building));
                }
            }
        }
        
        private static void Restore(UserEditContext user)
        {
            user.Normalization.Time = _fullModeNormalizationTime;
            user.Resources.Set(_fullModeUserAccountResources);

            if (!AppModel.Settings.Features.LocalStorage.Enabled) return;

            foreach (var storage in _localStorages)
            {
                // The snapshot object is assigned directly. A building that had no storage at save
                // time gets null.
                storage.Building.BuildingInfo.LocalStorage = storage.Resources;
            }
        }

        #endregion

        #region Normalization

        public static DateTime Normalize(UserEditContext user)
        {
            return Normalize(user, AppModel.ServerTime.UtcNow);
        }

        public static DateTime Normalize(UserEditContext user, DateTime time)
        {
            time = NormalizeTime(time);

            // A user already normalized past the target is left as it is, and its later time is
            // returned.
            if (user.Normalization.Time > time)
                return user.Normalization.Time;

            var resourcesUpdated = false;

            if (Mode == NormalizationMode.Full)
            {
                var objects = user.RawGameData.GetNormalizableList();

                INEvent nextEvent;
                // The objects are queried again after every event, so state changed by processing
                // is seen by the next pick.
                while ((nextEvent = GetNextEvent(user, objects, time)) != null)
                {
                    ProcessEvent(user, nextEvent);
                    resourcesUpdated = true;
                }
            }

            if (user.Normalization.Time != time)
            {
                ProcessEvent(user, MakeFinalEvent(time));
            }

            // resourcesUpdated is true only when at least one event ran in Full mode.
            user.Buying.Update(resourcesUpdated, false);
            user.Notifications.SetLastNormalizationTime(time);
            user.Normalization.OnNormalized.Enqueue();

            return user.Normalization.Time;
        }

        private static INEvent MakeFinalEvent(DateTime time)
        {
            INEvent last;
            if (Mode == NormalizationMode.Full)
            {
                last = new NEvent(time);
            }
            else
            {
                last = new NEventLight(time);
            }

            return last;
        }

        /// <summary>
        /// Each accepted event lowers the bound to its own time, so the last one accepted is the
        /// earliest. Ties go to the later object, events after the target are ignored, and null
        /// means nothing is due.
        /// </summary>
        private static INEvent GetNextEvent(UserEditContext cx, IEnumerable<INormalizable> objects, DateTime time)
        {
            INEvent min = null;
            foreach (var obj in objects)
            {
                INEvent e = obj.GetNextEvent(cx, time);
                if (e == null)
                    continue;
                if (e.Time > time)
                    continue;
                
                min = e;
                time = min.Time;
            }
            return min;
        }

        private static void ProcessEvent(UserEditContext user, INEvent e)
        {
            var normalizationTime = user.Normalization.Time;
            // Process always receives the previous normalization time as fromTime. An event
            // earlier than that leaves the time unchanged but is still processed, after a warning.
            if(normalizationTime <= e.Time)
            {
                user.Normalization.Time = e.Time;
            }
            else
            {
                Log.WarnFormat("NEvent normalization time is in past: {0} < {1}, {2}, {3}", e.Time, normalizationTime, e, user.Id);
            }

            e.Process(user, normalizationTime);
        }

        #endregion

        public static DateTime NormalizeTime(this DateTime time)
        {
            // Rounds up to the next multiple of 1000 ticks. For example, ticks ending in 1234 have
            // diff 234 and become ...2000; exact multiples stay as they are.
            var diff = time.Ticks % 1000L;
            if (diff != 0)
                time = new DateTime(time.Ticks + 1000L - diff);
            return time;
        }

        /// <summary>
        /// Holds a building and a clone of its local storage taken at save time. Resources stays
        /// null if the building had no storage.
        /// </summary>
        private class SavedStorage
        {
            public Resources Resources { get; private set; }
            public SceneObject Building { get; private set; }

            public SavedStorage(SceneObject building)
            {
                Building = building;
                if (building.BuildingInfo.LocalStorage != null)
                {
                    Resources = building.BuildingInfo.LocalStorage.Clone();    
                }
            }
        }
    }
}

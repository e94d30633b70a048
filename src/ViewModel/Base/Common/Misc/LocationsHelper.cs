/*
 * Static helpers that format map positions as localized text, scale tower radius and defence bonus
 * with level, and answer count and existence questions about a user's raid locations and mines.
 * The methods are independent and read state from the user context, AppModel and StaticData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.ViewModel.Base.Common.Misc {
    public static class LocationsHelper {
        public const int KmPerLevel = 30;
        public const int DefBonusPerLevel = 5;
        public const int TowerUpgradesCountPerLevel = 100;

        public static string GetMapPosString(MapPos mapPos) {
            // A null position prints "??" for both coordinates, so the text keeps the same shape.
            return mapPos != null ? GetMapPosString(mapPos.X, mapPos.Y) : GetMapPosString("??", "??");
        }

        public static string GetMapPosString(int x, int y) {
            return string.Format("{0} {1}; {2} {3}",
                Localizer.Instance.Localize("forms-common-mapPosX"), x,
                Localizer.Instance.Localize("forms-common-mapPosY"), y);
        }

        public static string GetMapPosString(string x, string y) {
            return string.Format("{0} {1}; {2} {3}",
                Localizer.Instance.Localize("forms-common-mapPosX"), x,
                Localizer.Instance.Localize("forms-common-mapPosY"), y);
        }

        public static int GetTowerInfluenceRadius(int level) {
            // Grows linearly: level 3 gives 3 * 30 = 90.
            return level * KmPerLevel;
        }

        public static int GetTowerDefenceBonus(int level) {
            // Level 4 gives 4 * 5 = 20.
            return level * DefBonusPerLevel;
        }

        public static bool CheckRaidLocationExistance(UserReadContext user) {
            // A null list counts as no locations; only locations that are not closed and have a
            // Type count.
            IEnumerable<RaidLocation> openLocations = user.Raids.Locations == null
                ? null
                : user.Raids.Locations.Where(loc => !loc.Closed && loc.Type != null);
            return openLocations != null && openLocations.Any();
        }

        public static TimeSpan GetTimeLeftToNextday(UserReadContext user) {
            DateTime nextDay = AppModel.ServerTime.UtcNow.Date.AddDays(1d);
            // Measured from the user's normalization time, not the current time, to the next UTC
            // midnight of server time.
            return nextDay - user.Normalization.Time;
        }

        public static int GetRaidLocationsCount(UserReadContext user) {
            // Unlike CheckRaidLocationExistance, this also counts open locations with a null Type.
            return user.Raids.Locations == null ? 0 : user.Raids.Locations.Count(l => !l.Closed);
        }

        public static int GetMineCount(UserReadContext user) {
            List<long> radarLocationsIds = user.Locations.CachedRadarLocationsIds;
            // The radar ids only gate the result: when they are null it is 0, and otherwise the
            // ids are not used.
            return radarLocationsIds != null
                ? AppModel.LocationNotes.GetAvailableMines().Count(note => note.IsMine)
                : 0;
        }

        public static string GetMineLevelTypeIndex(int kind, int level) {
            // Level is 1-based here: kind 2 at level 1 gives "2_0".
            return string.Format("{0}_{1}", kind, level - 1);
        }

        public static bool ValidateRaidLocationsCount(UserReadContext user) {
            int activeCount = user.Raids.GetActiveRaidLocationsCount();
            int maxCount = StaticData.Current.MaxNewLocationsPerRefresh;
            // Strictly below the maximum: with a maximum of 3, two active passes and three fail.
            return activeCount < maxCount;
        }
    }
}

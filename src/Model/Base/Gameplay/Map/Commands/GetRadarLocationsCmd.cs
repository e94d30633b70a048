/*
 * Gets the location notes visible to the user's radar, reusing the cached ids while they are
 * fresh. OnStarting serves the cache unless the radar level changed since caching or the last
 * update is older than UpdateTimeOut, and both full and partial server answers are stored through
 * UpdateRadarLocations.
 */
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Map.Commands
{
    public class GetRadarLocationsCmd : UserCmd<MapOutput>
    {
        /// <summary>
        /// Radar level read in OnStarting and stored with the fetched results, so a later call can
        /// tell whether the level changed.
        /// </summary>
        private int _radarLevel;

        public GetRadarLocationsCmd()
        {
            Init("GetRadarLocations");
        }

        protected override bool OnStarting()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                _radarLevel = user.Sector.GetRadarLevel();
                if (_radarLevel != user.Locations.CachedRadarLevel
                    || AppModel.ServerTime.UtcNow - user.Locations.RadarLocationsLastUpdate > LocationWrapperReadOnly.UpdateTimeOut)
                {
                    return false;
                }
                Response.InitFromCache(new MapOutput
                {
                    LocationNotes = AppModel.LocationNotes.GetByIds(user.Locations.CachedRadarLocationsIds),
                });
                return true;
            }
        }

        protected override void OnOkFull(MapOutput output)
        {
            OnOkPartial(output);
        }

        protected override void OnOkPartial(MapOutput output)
        {
            using (var user = AppModel.EditUser())
            {
                user.Locations.UpdateRadarLocations(_radarLevel, output);
            }
        }
    }
}

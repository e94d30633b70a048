/*
 * Keeps the location cache current. Server-sent locations are merged into the inherited list by
 * id, and radar results replace the stored radar level and id list. Each update ends by queueing
 * an event, so listeners react only after the data has changed.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;
using Json;

namespace Assets.Model.Base.Gameplay.Locations
{
public class LocationWrapper : LocationWrapperReadOnly
{
    public LocationWrapper(User user, SectorWrapper sector)
        : base(user, sector)
    {
    }

    public void UpdateLocations(List<Location> locations)
    {
        foreach (Location location in locations)
        {
            // This is a linear search for each incoming location. Unknown ids are appended, and
            // known ones are updated in place, so the cached object stays the same instance.
            int index = CachedLocations.FindIndex(l => l.Id == location.Id);
            if (index == -1)
                CachedLocations.Add(location);
            else
            {
                CachedLocations[index].Update(UserEditContext.Current, location);
                AppModel.LocationNotes.Update(location);
            }
        }

        // Queued once for the whole batch, not once per location.
        LocationsChanged.Enqueue();
    }

    public void UpdateRadarLocations(int radarLevel, MapOutput mapOutput)
    {
        AppModel.LocationNotes.Update(mapOutput.LocationNotes);
        AppModel.UserNotes.Update(mapOutput.UserNotes);
        List<long> locationIds = mapOutput.LocationNotes.Select(l => l.Id).ToList();
        CachedRadarLevel = radarLevel;
        CachedRadarLocationsIds = locationIds;
        RadarLocationsLastUpdate = AppModel.ServerTime.UtcNow;
        RadarLocationLoaded.Enqueue();
    }
}
}

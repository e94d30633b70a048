/*
 * Sends a mine collection request for a cached location. Once the server accepts it, the
 * collection is marked locally, so mine timers restart from the current server time.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Network;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.Mines
{
public class CollectMineResourcesCmd : GameCmd<CollectMineResourcesCmd.Input, int>
{
    public class Input
    {
        [Json("i")]
        public long LocationId;
    }

    private readonly Location _location;

    public CollectMineResourcesCmd(Location location)
    {
        _location = location;
        // The request takes its id and routing segment from the mine's note, so the note must
        // already be cached.
        LocationNote locationNote = AppModel.LocationNotes.GetMineById(location.Id);

        EventCategory = EventCategory.Locations;
        Init(
            "CollectMineResources",
            new Input()
            {
                LocationId = locationNote.Id
            })
            .SetSegment(locationNote.SegmentId);
    }

    protected override void OnOk(int result)
    {
        // Resets the base time that GetMineLastCollectionTime returns.
        _location.GameData.MineData.LastCollectionTime = AppModel.ServerTime.UtcNow;
        using (var ucx = AppModel.EditUser())
        {
            ucx.Notifications.MineResourcesCollected();
        }
    }
}
}

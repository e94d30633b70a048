/*
 * Map command for the general map cache: once the rectangle's blocks are known, its result is
 * every user note and location note inside Rect, read from the shared AppModel stores.
 */
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Map.Commands
{
    public class GetMapCmd : MapCmd
    {
        public GetMapCmd(MapRect rect)
            : base(rect, "GetMap", MapCacheTypeId.Map)
        {
        }

        protected override void SetResult()
        {
            var users = AppModel.UserNotes.GetByMapRect(Rect);
            var locations = AppModel.LocationNotes.GetByMapRect(Rect);
            Dto = new MapOutput
            {
                UserNotes = users,
                LocationNotes = locations,
            };
        }
    }
}

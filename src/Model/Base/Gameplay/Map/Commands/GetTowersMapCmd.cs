/*
 * Map command for the towers cache: its result holds only tower location notes in Rect, with
 * UserNotes null, so the alliance lookup in MapCmd checks only location occupants.
 */
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Map.Commands
{
    public class GetTowersMapCmd : MapCmd
    {
        public GetTowersMapCmd(MapRect rect)
            : base(rect, "GetTowersMap", MapCacheTypeId.TowersMap)
        {
        }

        protected override void SetResult()
        {
            var locations = AppModel.LocationNotes.GetTowersByMapRect(Rect);
            Dto = new MapOutput
            {
                UserNotes = null,
                LocationNotes = locations,
            };
        }
    }
}

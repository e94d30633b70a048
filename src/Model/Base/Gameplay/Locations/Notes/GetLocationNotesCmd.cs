/*
 * Asks the server for notes on the given location ids and, on success, merges the returned list
 * into AppModel.LocationNotes; the id list is sent exactly as given.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Network;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.Notes
{
public class GetLocationNotesCmd : GameCmd<GetLocationNotesCmd.Input, List<LocationNote>>
{
    public class Input
    {
        [Json("i")]
        public List<long> LocationIds;
    }

    public GetLocationNotesCmd(List<long> locationIds)
    {
        Init(
            "GetLocationNotes",
            new Input()
            {
                LocationIds = locationIds,
            });
    }

    protected override void OnOk(List<LocationNote> result)
    {
        AppModel.LocationNotes.Update(result);
    }
}
}

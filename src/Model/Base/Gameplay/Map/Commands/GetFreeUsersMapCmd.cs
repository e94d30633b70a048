/*
 * Asks the server for the user notes within Radius of a map position and, on success, merges the
 * returned notes into the shared AppModel.UserNotes store.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Map.Commands
{
    public class GetFreeUsersMapCmd : GameCmd<GetFreeUsersMapCmd.Input, GetFreeUsersMapCmd.Output>
    {
        public class Input
        {
            [JsonAttribute("p")]
            public MapPos Position;

            [JsonAttribute("r")]
            public int Radius;
        }

        public class Output 
        {
            [JsonAttribute("n")] 
            public List<UserNote> UserNotes;
        }

        public GetFreeUsersMapCmd(MapPos position, int radius)
        {
            Init("GetFreeUsersMap", new Input
            {
                Position = position,
                Radius = radius,
            });
        }
        protected override void OnOk(Output result)
        {
            // The notes go into the shared store rather than staying on the command, so map
            // readers see them through AppModel.UserNotes.
            AppModel.UserNotes.Update(result.UserNotes);
        }
    }
}

/*
 * Asks for another user's game data with "VisitUser3", sending both the visited user's id and the
 * caller's own AppModel.UserId. The request goes to the segment stored in the visited user's note.
 * OnOk does nothing with the result.
 */
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
    public class GetUserGameDataCmd: GameCmd<GetUserGameDataCmd.Input, GetUserGameDataCmd.Output>
    {
        public GetUserGameDataCmd(long userId)
        {
            // The segment is read from AppModel.UserNotes before Init, so a note for userId has to
            // be available when the command is built.
            int segment = AppModel.UserNotes[userId].SegmentId;
            Init("VisitUser3",
                 new Input
                 {
                     UserId = userId,
                     VisitorUserId = AppModel.UserId
                 }).SetSegment(segment);
        }

        protected override void OnOk(Output result)
        {
        }

        public class Input
        {
            [Json("v")]
            public long VisitorUserId;

            [Json("i")]
            public long UserId;
        }

        public class Output
        {
            [Json("i")]
            public long UserId;

            [Json("g")]
            public UserGameData GameData;

        }

    }
}

/*
 * Loads another user's game state for viewing. It looks up that user's note to find the server
 * segment, then sends a "VisitUser2" request there. On success it builds a User from the reply and
 * wraps it in a UserReadContext; on error it keeps the fault. Notifier receives OnStarting first,
 * then OnOk or OnError, then OnFinished.
 */
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Users.Commands
{
    public class UserVisitCmd : WrapperCmd<UserReadContext>
    {
        private readonly long _userId;

        public UserVisitCmd(long userId) : base("UserVisitCmd")
        {
            _userId = userId;
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            // The note supplies the segment the request must be routed to, so a user without a
            // note cannot be visited.
            var note = AppModel.UserNotes[_userId];
            if (note == null)
                throw new System.ArgumentException("note");

            new RealUserVisitCmd(_userId, note.SegmentId)
                .IfOk(cmd =>
                    {
                        // The callback receives the base command type, so it is cast back to reach
                        // the typed Output.
                        var output = ((RealUserVisitCmd)cmd).Response.Dto;
                        var user = new User(output.UserId, output.SocialData, output.GameData);
                        // The wrapper gets null as its second argument.
                        var userWrapper = new UserWrapper(user, null);
                        Dto = new UserReadContext(userWrapper, false, false);
                        Notifier.OnOk();
                    })
                .IfError(cmd =>
                    {
                        FaultDto = cmd.Response.FaultDto;
                        Notifier.OnError();
                    })
                .IfFinished(cmd =>
                    {
                        Notifier.OnFinished();
                        if (Dto != null)
                            Dto.Dispose();
                    })
                .Execute();
        }

        public class Output
        {
            /// <summary>
            /// The single-letter JSON keys must match the field names in the server reply.
            /// </summary>
            [Json.JsonAttribute("i")]
            public long UserId;
            [Json.JsonAttribute("s")]
            public UserSocialData SocialData;
            [Json.JsonAttribute("g")]
            public UserGameData GameData;

            [Json.JsonAttribute("a")]
            public Alliances.Notes.AllianceNote AllianceNote;
        }

        private class RealUserVisitCmd : GameCmd<long, Output>
        {
            public RealUserVisitCmd(long userId, int segmentId)
            {
                // The user id is the request's only argument.
                Init("VisitUser2", userId).SetSegment(segmentId);
            }

            protected override void OnOk(Output result)
            {
                // The alliance note from the reply refreshes the shared AllianceNotes store, in
                // addition to the user data handled by the caller.
                AppModel.AllianceNotes.Update(result.AllianceNote);
            }
        }
    }
}

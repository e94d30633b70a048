/*
 * Tells the server, through MarkUserSkippedTutorial, that the user skipped the tutorial; the
 * command sends no input and handles no result.
 */
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Tracking
{
    public class TrackUserSkippedTutorialCmd : GameCmdNoResult<Void>
    {
        public TrackUserSkippedTutorialCmd()
        {
            Init("MarkUserSkippedTutorial", null);
        }

        protected override void OnOk()
        {
        }
    }
}

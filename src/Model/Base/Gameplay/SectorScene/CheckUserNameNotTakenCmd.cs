/*
 * Asks the server whether a name is invalid or already taken, and may get suggested alternatives.
 * A null or empty name throws ClientLogicException before any request is built. OnOk stores
 * nothing.
 */
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.SectorScene
{
    public class CheckUserNameNotTakenCmd : GameCmd<string, CheckUserNameNotTakenCmd.Output>
    {
        public CheckUserNameNotTakenCmd(string newName)
        {
            if (string.IsNullOrEmpty(newName))
            {
                throw new ClientLogicException(ErrorCode.Sector_InvalidName, "Invalid sector name.");
            }

            Init("CheckUserNameNotTaken", newName);
        }

        protected override void OnOk(Output result)
        {
        }

        /// <summary>
        /// The two flags are separate: a name can come back invalid, taken, or neither.
        /// </summary>
        public class Output
        {
            [Json("i")]
            public bool InvalidName;

            [Json("t")]
            public bool Taken;
                
            [Json("a")]
            public string[] AlternativeNames;
        }
    }
}

/*
 * One step of the device authentication flow. Type says which kind of step it is, and a separate
 * parameter object per kind carries the data, such as cluster block replacement, a question or
 * data to send.
 */
using Assets.Model.Base.Common.Settings;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class DeviceAuthAction
    {
        [Json("t")]
        public DeviceAuthActionType Type;

        [Json("r")]
        public ReplaceClusterBlockParams ReplaceClusterBlockParams;

        [Json("n")]
        public ReplaceConnectionDataParams ReplaceConnectionDataParams;

        [Json("e")]
        public ReplaceStateTransparendDataParams ReplaceStateTransparendDataParams;

        [Json("c")]
        public SetClusterParams SetClusterParams;

        [Json("q")]
        public AskQuestionParams AskQuestionParams;

        [Json("s")]
        public SendToServerParams SendToServerParams;
    }
}

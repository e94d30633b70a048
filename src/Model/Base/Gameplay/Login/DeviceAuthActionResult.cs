/*
 * Result of an auth action; holds the answer to a question.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class DeviceAuthActionResult
    {
        [Json("q")]
        public AskQuestionResultParams AskQuestionParams;
    }
}

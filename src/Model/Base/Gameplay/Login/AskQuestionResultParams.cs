/*
 * Answer to an auth question: the question id, the chosen option id and an opaque data string.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class AskQuestionResultParams
    {
        [Json("i")]
        public int Id;

        [Json("s")]
        public int SelectedOptionId;

        [Json("p")]
        public string TransparentData;
    }
}

/*
 * Wraps the sign-in result together with the static data returned alongside it.
 */
using Assets.Model.Base.Gameplay.Static;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class SignInResultDto2
    {
        [Json("l")]
        public SignInResultDto SignInResult;

        [Json("s")]
        public StaticData StaticData;
    }
}

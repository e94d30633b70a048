/*
 * New opaque string that replaces the one in the auth state.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class ReplaceStateTransparendDataParams
    {
        [Json("t")]
        public string TransparentData;
    }
}

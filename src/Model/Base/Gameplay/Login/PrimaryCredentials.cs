/*
 * Primary login credentials: a numeric user id and its auth key, as stored per device user.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class PrimaryCredentials
    {
        [Json("i")]
        public long Id;

        [Json("a")]
        public string AuthKey;

        public PrimaryCredentials()
        {
        }

        public PrimaryCredentials(long id, string authKey)
        {
            Id = id;
            AuthKey = authKey;
        }
    }
}

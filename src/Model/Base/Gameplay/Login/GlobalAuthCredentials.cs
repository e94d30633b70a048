/*
 * Email and password for a global account. Password may be null, which the IsGlobalWithoutPassword
 * checks treat as a passwordless account.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class GlobalAuthCredentials
    {
        [Json("e")]
        public string Email;
        [Json("p")]
        public string Password;

        public GlobalAuthCredentials()
        {
        }

        public GlobalAuthCredentials(string email, string password)
        {
            Email = email;
            Password = password;
        }
    }
}

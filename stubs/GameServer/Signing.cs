// Stands in for the game server's reply signing: the client's ResponseReader takes a first line of
// 32 lowercase hex digits, the MD5 of "RESPONSE_SIGNATURE_SECRET" + reply + seed, where the seed is
// the method name, the signin-userId and the signin-authKey of the request (as the client's
// GameRequest builds it).
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
    public static class Signing
    {
        public const string Secret = "RESPONSE_SIGNATURE_SECRET";

        public static string Sign(string reply, string seed)
        {
            return Md5(Secret + reply + seed) + "\n" + reply;
        }

        public static string Md5(string text)
        {
            return System.Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }
}

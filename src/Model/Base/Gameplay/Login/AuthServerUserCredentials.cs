using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    //Конструктор без параметров нужен для парсинга из Json
    public class AuthServerUserCredentials
    {
        [JsonAttribute("i")]
        public long? SocialId;
        [JsonAttribute("e")]
        public string Email;
        [JsonAttribute("p")]
        public string Password;
        [JsonAttribute("a")]
        public string AuthSecurityKey;
        [JsonAttribute("s")]
        public int? ClusterId;

        /// <summary>
        /// The output contains the password and security key in plain text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("(Sid='{0}', Email='{1}', Pass='{2}', SecKey='{3}' Cluster='{4}')", SocialId, Email, Password, AuthSecurityKey, ClusterId);
        }
    }
}

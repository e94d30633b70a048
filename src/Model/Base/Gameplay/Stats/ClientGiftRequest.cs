/*
 * Carries one incoming gift request as JSON-mapped strings: the sender, the request id, the
 * creation time and the sender's social id.
 */
namespace Assets.Model.Base.Gameplay.Stats
{
    using Json;

    public class ClientGiftRequest
    {
        [JsonAttribute("f")]
        public string From;

        [JsonAttribute("r")]
        public string RequestId;

        [JsonAttribute("d")]
        public string CreatedTime;

        [JsonAttribute("s")]
        public string FromSocialId;
    }
}

/*
 * Holds the known bound user id sent with a Facebook reconnect.
 */
namespace Assets.Model.Base.Gameplay.Login
{
    public class FacebookAccountReconnectData
    {
        [Json.Json("k")] public long KnownBoundUserId;
    }
}

/*
 * Response body of the refresh call, carrying the chat refresh answer read from the "chat" key.
 */
using Assets.Model.Base.Gameplay.Chat.Data;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;

namespace Assets.Model.Base.Gameplay.AutoRefresh
{
    public class AutoRefreshResponseDto : ResponseDto
    {
        [JsonAttribute("chat")]
        public ChatRefreshResponse ChatRefresh;
    }
}

/*
 * Request body for the periodic refresh call, serialized through the Json attributes: a chat
 * refresh request under "chat" and failover statistics under "failstats".
 */
using Assets.Model.Base.Gameplay.Chat.Data;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.HttpServer.Failover;
using Json;

namespace Assets.Model.Base.Gameplay.AutoRefresh
{
    public class AutoRefreshRequestDto : RequestDto
    {
        [JsonAttribute("chat")]
        public ChatRefreshRequest ChatRefresh;

        [JsonAttribute("failstats")]
        public FailoverStatisticsDto FailoverStatistics;

        public AutoRefreshRequestDto()
        {
            // The chat part is created here, so a fresh request always carries one;
            // FailoverStatistics stays null until a caller sets it.
            ChatRefresh = new ChatRefreshRequest();
        }
    }
}

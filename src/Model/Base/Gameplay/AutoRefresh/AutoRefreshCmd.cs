using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.HttpServer.Failover;
using Json;

namespace Assets.Model.Base.Gameplay.AutoRefresh
{
    /// <summary>
    /// The periodic refresh. Its request carries what every game request carries (known revision,
    /// pending reads and clicks, changed settings, the full refresh flag) with the chat part and the
    /// failover statistics; its reply is applied as a game reply (the user's data when the server
    /// sends it, quests, mail) and the chat rooms' new messages go to the chat on the main thread.
    /// An error shows a dialog only when a relogin is due.
    /// </summary>
    public class AutoRefreshCmd : BaseGameCmd<AutoRefreshCmd.RefreshRequest, AutoRefreshCmd.RefreshResponse>
    {
        public AutoRefreshCmd()
        {
            Request = new RefreshRequest();
        }

        protected override void OnOk()
        {
            var chat = Response.Dto.ChatRefresh;
            AppModel.MainThread.DispatchOrEnqueue("AutoRefresh.Chat", () => AppModel.Chat.Update(chat));
        }

        protected override void OnError(FaultDto faultDto)
        {
            HandleError(faultDto, ErrorSource.AutoRefresh, true);
        }

        public class RefreshRequest : GameRequest<AutoRefreshRequestDto>
        {
            public RefreshRequest()
                : base("AutoRefresh")
            {
            }

            /// <summary>
            /// Built at send time, so the pending changes purged into it are those of that moment.
            /// </summary>
            protected override void OnSending()
            {
                var dto = new AutoRefreshRequestDto();
                AppModel.ServerRequestResponse.InitRequestDto(dto);
                dto.ChatRefresh = AppModel.Chat.GetRefreshRequest();
                dto.FailoverStatistics = HttpFailoverByGameServer.GetStatisticsToSend();

                Dto = dto;
                Json = JsonMain.ToJsonStr(dto, false);
            }
        }

        public class RefreshResponse : GameResponse<AutoRefreshResponseDto>
        {
            protected override void OnJsonOk()
            {
                base.OnJsonOk();
                AppModel.ServerRequestResponse.ProcessResponseDto(Dto);
            }

            /// <summary>
            /// Puts back the pending changes the request took, so the next request sends them.
            /// </summary>
            protected override void OnJsonError(GameRequest request)
            {
                AppModel.ServerRequestResponse.UndoRequestDto(((GameRequest<AutoRefreshRequestDto>)request).Dto);
            }
        }
    }
}

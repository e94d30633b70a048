/*
 * Parses an alliance reply, choosing the plain or generic DTO by whether TValue is Void. It then
 * hands the DTO to the alliance model, whose return value decides whether the command takes the
 * full or partial refresh path.
 */
using Assets.Model.Base.Network.GameServer.Dto;

namespace Assets.Model.Base.Network.GameServer
{
    public class AllianceResponse<TValue> : GameResponse<AllianceResponseDto>
    {
        public bool FullAllianceRefresh { get; private set; }
        public TValue Value { get; private set; }

        protected override void OnJsonOk()
        {
            if (typeof(TValue) == typeof(Void))
            {
                ParseJson<AllianceResponseDto>();
            }
            else
            {
                var dto = ParseJson<AllianceResponseDto<TValue>>();
                Value = dto.Value;
            }

            // ParseJson has already stored the parsed DTO in Dto in both branches.
            FullAllianceRefresh = AppModel.ServerAllianceRequestResponse.ProcessResponseDto(Dto);
        }
    }
}

/*
 * Response that parses the server JSON into a ResponseDto, with a typed Value unless TValue is
 * Void, and lets ServerRequestResponse process it; on error it rolls back the DTO that the request
 * registered.
 */
using System;
using Assets.Model.Base.Network.GameServer.Dto;

namespace Assets.Model.Base.Network.GameServer
{
	public class UserResponse<TValue> : GameResponse<ResponseDto>
	{
		public UserResponse()
		{
		}

		public bool FullUserRefresh { get; private set; }

		public TValue Value { get; private set; }

		public void InitFromCache(TValue value)
		{
			Value = value;
		}

		protected override void OnJsonOk()
		{
			if (typeof (TValue) == typeof (Void))
			{
				this.ParseJson<ResponseDto>();
			}
			else
			{
				var dto = this.ParseJson<ResponseDto<TValue>>();
				this.Value = dto.Value;
			}

			// The bool from ProcessResponseDto is kept as FullUserRefresh; a response filled by
			// InitFromCache never reaches this line and keeps false.
			FullUserRefresh = AppModel.ServerRequestResponse.ProcessResponseDto(Dto);
		}

		protected override void OnJsonError(GameRequest request)
		{
			AppModel.ServerRequestResponse.UndoRequestDto(((GameRequest<RequestDto>)request).Dto);
		}
	}
}

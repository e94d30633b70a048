/*
 * Request that wraps a typed value into a RequestDto just before sending and serializes that DTO
 * to JSON.
 */
using System;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Dependencies.Logging;

namespace Assets.Model.Base.Network.GameServer
{
	public class UserRequest<TValue> : GameRequest<RequestDto>
	{
		public UserRequest(string method, TValue value)
			: base(method)
		{
			Value = value;
		}

		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public TValue Value { get; private set; }

		protected override void OnSending()
		{
			if (Value is RequestDto)
			{
				Log.ErrorFormat("The value must not be RequestDto type: {0}", Value.GetType().Name);
			}

			// Void marks a command with no input, so it sends the bare RequestDto; any other type
			// is carried in RequestDto<TValue>.Value.
			var dto = typeof(TValue) == typeof(Void)
				          ? new RequestDto()
				          : new RequestDto<TValue> {Value = Value};

			// The DTO is initialized through ServerRequestResponse before serialization, so
			// whatever that call fills in becomes part of the JSON.
			AppModel.ServerRequestResponse.InitRequestDto (dto);

			this.Dto = dto;
			this.Json = global::Json.JsonMain.ToJsonStr (dto, false);
		}
	}
}

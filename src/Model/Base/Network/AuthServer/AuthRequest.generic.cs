namespace Assets.Model.Base.Network.AuthServer
{
	/// <summary>
	/// Sends the DTO as the JSON body.
	/// </summary>
	public class AuthRequest<TDto> : AuthRequest
	{
		public AuthRequest(string method, TDto dto) : base(method)
		{
			Dto = dto;
		}

		public TDto Dto { get; private set; }

		protected override void OnSending()
		{
			Json = JsonMain.ToJsonStr(Dto);
		}
	}
}

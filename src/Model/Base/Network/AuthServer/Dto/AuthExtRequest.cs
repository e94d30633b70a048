namespace Assets.Model.Base.Network.AuthServer.Dto
{
	/// <summary>
	/// Sends the input wrapped in an AuthRequestDto (app, locale, device auth state, action
	/// results), which the caller fills through Dto before executing.
	/// </summary>
	public class AuthExtRequest<T> : AuthRequest
	{
		public AuthExtRequest(string method, T value) : base(method)
		{
			Dto = new AuthRequestDto<T> { Value = value };
		}

		public AuthRequestDto<T> Dto { get; private set; }

		public T Value { get { return Dto.Value; } }

		protected override void OnSending()
		{
			Json = JsonMain.ToJsonStr(Dto);
		}
	}
}

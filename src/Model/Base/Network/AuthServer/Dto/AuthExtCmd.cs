namespace Assets.Model.Base.Network.AuthServer.Dto
{
	/// <summary>
	/// Auth command of the extended protocol; BaseAuthExtCmd runs it and the actions it returns.
	/// </summary>
	public abstract class AuthExtCmd<TIn, TOut> : BaseAuthCmd<AuthExtRequest<TIn>, AuthExtResponse<TOut>>
	{
		protected AuthExtRequest<TIn> Init(string method, TIn input)
		{
			var request = new AuthExtRequest<TIn>(method, input);
			Request = request;
			return request;
		}
	}
}

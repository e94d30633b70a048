namespace Assets.Model.Base.Network.AuthServer
{
	/// <summary>
	/// Auth command whose body is the input as JSON and whose reply is the output as JSON.
	/// </summary>
	public abstract class AuthCmd<TIn, TOut> : BaseAuthCmd<AuthRequest<TIn>, AuthResponse<TOut>>
	{
		protected AuthRequest<TIn> Init(string method, TIn input)
		{
			var request = new AuthRequest<TIn>(method, input);
			Request = request;
			return request;
		}
	}
}

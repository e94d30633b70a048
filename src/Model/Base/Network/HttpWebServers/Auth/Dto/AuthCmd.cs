using Assets.Model.Base.Network.AuthServer;

namespace Assets.Model.Base.Network.HttpWebServers.Auth.Dto
{
	/// <summary>
	/// Auth command without input: the request has no body, the reply is the output as JSON.
	/// </summary>
	public abstract class AuthCmd<TOut> : BaseAuthCmd<AuthRequest, AuthResponse<TOut>>
	{
		protected AuthRequest Init(string method)
		{
			var request = new AuthRequest(method);
			Request = request;
			return request;
		}
	}
}

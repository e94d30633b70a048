namespace Assets.Model.Base.Network.AuthServer.Dto
{
	/// <summary>
	/// The reply is an AuthResponseDto: actions, a fail result and the output under "o".
	/// </summary>
	public class AuthExtResponse<T> : AuthResponse<AuthResponseDto<T>>
	{
		public T Value { get { return Dto == null ? default(T) : Dto.Value; } }
	}
}

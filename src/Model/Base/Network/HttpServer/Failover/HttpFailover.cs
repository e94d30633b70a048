/*
 * Shared instances of the two failover modes, disabled and game-server driven.
 */
namespace Assets.Model.Base.Network.HttpServer.Failover
{
	public static class HttpFailover
	{
		public static readonly HttpFailoverDisabled Disabled = new HttpFailoverDisabled();
		public static readonly HttpFailoverByGameServer ByGameServer = new HttpFailoverByGameServer();
	}
}

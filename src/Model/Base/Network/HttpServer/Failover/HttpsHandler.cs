namespace Assets.Model.Base.Network.HttpServer.Failover
{
	/// <summary>
	/// HTTPS set-up run once before the first command; the framework's defaults apply, so there is
	/// nothing to set.
	/// </summary>
	public static class HttpsHandler
	{
		public static void Init()
		{
		}
	}
}

namespace Assets.Model.Base.Network.HttpServer.Caching
{
	/// <summary>
	/// Profiler settings the app view sets at start; nothing samples them.
	/// </summary>
	public static class Profiler
	{
		public static int maxNumberOfSamplesPerFrame { get; set; }
	}
}

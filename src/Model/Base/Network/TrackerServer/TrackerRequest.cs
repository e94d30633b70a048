using Assets.Model.Base.Network.HttpServer;

namespace Assets.Model.Base.Network.TrackerServer
{
	/// <summary>
	/// POST to the auth server URL with the method in the server-method header; the body carries
	/// the advertising id under "aid".
	/// </summary>
	public class TrackerRequest : HttpRequest
	{
		private bool _built;

		public TrackerRequest(string method)
		{
			Url = AppModel.Settings.AuthServer.AuthUrl;
			HttpMethod = "POST";
			Tag = method;
		}

		public string Aid { get; set; }

		protected sealed override void OnPreBuildWebRequest()
		{
			if (_built) return;
			HttpHeaders.Add("server-method", Tag);
			SetHttpBody(JsonMain.ToJsonStr(new Body { Aid = Aid }));
			_built = true;
		}

		private class Body
		{
			[Json("aid")] public string Aid;
		}
	}
}

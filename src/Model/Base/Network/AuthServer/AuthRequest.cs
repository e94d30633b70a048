/*
 * Builds a POST to the auth server URL, with the method name used as both the Tag and a
 * "server-method" header. Subclasses supply the body by setting Json in OnSending, which runs once
 * just before the web request is built.
 */
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Network.HttpServer;
using Json;

namespace Assets.Model.Base.Network.AuthServer
{
	public class AuthRequest : HttpRequest
	{
		/// <summary>
		/// Set after the first build so that later OnPreBuildWebRequest calls neither rerun
		/// OnSending nor add the headers a second time.
		/// </summary>
		bool _built;

		public string ServerMethod { get; protected set; }
		public string Json { get; protected set; }

		public AuthRequest(string method)
		{
			Url = AppModel.Settings.AuthServer.AuthUrl;
			HttpMethod = "POST";

			Tag = method;
			ServerMethod = method;
		}

		protected virtual void OnSending() { }

		protected sealed override void OnPreBuildWebRequest()
		{
			if (_built) return;
			// OnSending must come before InitPost, because InitPost sends whatever Json holds at
			// that moment.
			OnSending();
			InitPost();
			_built = true;
		}

		void InitPost()
		{
			var serverSettings = AppModel.Settings.GameServer;
			var credentials = serverSettings.Credentials;

			HttpHeaders.Add("client-ver", credentials.ClientVersion);
			HttpHeaders.Add("server-method", ServerMethod);
			SetHttpBody(Json);
		}
	}
}

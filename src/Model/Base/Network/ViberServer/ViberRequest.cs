/*
 * Builds POST requests to the Viber API. The URL is BuildSettings.ViberApiUrl with the method name
 * appended directly, and the same name serves as Tag and ServerMethod. The body is JSON text,
 * which the generic subclass serializes from its DTO. Construction throws
 * InvalidOperationException if the base URL is null or empty.
 */
using Json;
using System;

using Assets.Dependencies.Build;
using Assets.Model.Base.Network.HttpServer;


namespace Assets.Model.Base.Network.ViberServer
{
	public class ViberRequest<TDto> : ViberRequest
	{
		public ViberRequest(string method, TDto dto) : base(method, JsonMain.ToJsonStr(dto))
		{
			Dto = dto;
		}

		public TDto Dto { get; protected set; }
	}

	public class ViberRequest : HttpRequest
	{
		public string ServerMethod { get; protected set; }

		private bool _built;

		public ViberRequest(string method, string json) : this(method)
		{
			SetHttpBody(json);
		}

		private ViberRequest(string method)
		{
			if (String.IsNullOrEmpty(BuildSettings.ViberApiUrl))
				throw new InvalidOperationException("Viber API Url must be set");

			Url = BuildSettings.ViberApiUrl + method;
			HttpMethod = "POST";
			Tag = method;
			ServerMethod = method;
		}

		protected sealed override void OnPreBuildWebRequest()
		{
			if (_built)
				return;

			_built = true;
		}
	}
}

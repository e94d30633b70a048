/*
 * Reads a Viber API reply. InitJsonOnOk decodes the HTTP body with its charset, keeps the raw text
 * in Json, and lets the subclass Parse it. It then stores GetStatus in ErrorCode and returns true
 * only for Success. Parse failures log up to 64 characters of the body and rethrow, so
 * InitJsonOnOk propagates them instead of returning false.
 */
using Assets.Dependencies.Logging;
using Assets.Model.Base.Network.HttpServer;
using Assets.Model.Base.Network.HttpServer.Utils;

namespace Assets.Model.Base.Network.ViberServer
{
	public class ViberResponse<TDto> : ViberResponse where TDto : ViberDto
	{
		public TDto Dto { get; private set; }


		protected override void Parse(string json)
		{
			try
			{
				Dto = global::Json.JsonMain.FromJsonStr<TDto>(json);
			}
			catch (System.Exception e)
			{
				json = json != null && json.Length >= 64 ? json.Substring(0, 64) + "..." : json;
				var msg = string.Format("Failed to parse Response JSON to {0}: {1}", typeof(TDto).FullName, json);
				Log.Warn(msg, e);
				var exceptionMessage = string.Format("Failed to parse Response JSON to {0}", typeof(TDto).FullName);
				throw new System.Exception(exceptionMessage, e);
			}
		}

		protected override ViberErrorCode GetStatus()
		{
			// Only valid after Parse has succeeded; before that Dto is null.
			return Dto.Status;
		}
	}


	public abstract class ViberResponse : HttpResponse
	{
		protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public string Json { get; private set; }
		public ViberErrorCode ErrorCode { get; private set; }


		public bool InitJsonOnOk()
		{
			var httpStream = HttpData;
			if (httpStream == null)
				throw new System.Exception("Response JSON is null");

			var response = new ResponseReader(httpStream, HttpCharset);

			Json = response.Json;
			Parse(response.Json);

			var error = GetStatus();
			ErrorCode = error;
			return error == ViberErrorCode.Success;
		}

		protected abstract ViberErrorCode GetStatus();
		protected abstract void Parse(string json);
	}
}

/*
 * Turns a tracker server's HTTP reply into either a typed DTO or a FaultDto. InitJsonOnOk reads
 * the body: a body starting with "e" is a fault, and anything else is parsed as TDto. A parse
 * failure logs at most the first 64 characters of the body and is rethrown as JsonException.
 * InitJsonOnError fills FaultDto from a transport exception instead.
 */
using System;

using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.HttpServer;
using Assets.Model.Base.Network.HttpServer.Utils;

using Json;
using Json.Core;

namespace Assets.Model.Base.Network.TrackerServer
{
	public class TrackerResponse<TDto> : HttpResponse
	{
		protected static readonly Dependencies.Logging.ILog Log =
			Dependencies.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public TDto Dto { get; private set; }
		public FaultDto FaultDto { get; private set; }


		public bool InitJsonOnOk(TrackerRequest request)
		{
			var httpStream = HttpData;
			if (httpStream == null)
				throw new Exception("Response JSON is null");

			var response = new ResponseReader(httpStream, HttpCharset);
			// For a body such as e{...}, the text after the first character is parsed as FaultDto
			// and the method returns false, leaving Dto unset.
			if (response.Json.StartsWith("e"))
			{
				var responseBody = response.Json.Substring(1);
				FaultDto = JsonMain.FromJsonStr<FaultDto>(responseBody);
				return false;
			}

			Dto = ParseJson<TDto>(response.Json);
			return true;
		}

		private static T ParseJson<T>(string json) where T : TDto
		{
			try
			{
				return JsonMain.FromJsonStr<T>(json);
			}
			catch (Exception e)
			{
				json = json != null && json.Length >= 64 ? json.Substring(0, 64) + "..." : json;
				var msg = string.Format("Failed to parse Response JSON to {0}: {1}", typeof(T).FullName, json);
				Log.Warn(msg, e);
				var exceptionMessage = string.Format("Failed to parse Response JSON to {0}", typeof(T).FullName);
				throw new JsonException(exceptionMessage, e);
			}
		}


		public void InitJsonOnError(Exception e)
		{
			FaultDto = new FaultDto(e);
		}
	}
}

/*
 * Reads an auth server reply. InitJsonOnOk decodes the body; a leading "e" marks a fault and fills
 * FaultDto, and any other body is stored as Json before OnJsonOk runs, which the generic subclass
 * uses to parse the typed Dto. Transport failures go through InitJsonOnError, which wraps the
 * exception in a FaultDto.
 */
using Assets.Dependencies.Logging;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.HttpServer;
using Assets.Model.Base.Network.HttpServer.Utils;
using Json;

namespace Assets.Model.Base.Network.AuthServer
{
    public class AuthResponse<TDto> : AuthResponse
    {
        public TDto Dto { get; private set; }

        protected override void OnJsonOk()
        {
            Dto = ParseJson<TDto>();
        }

        /// <summary>
        /// The T : TDto bound lets a subclass parse into a derived DTO type while the result still
        /// lands in Dto.
        /// </summary>
        protected T ParseJson<T>() where T : TDto
        {
            try
            {
                var json = JsonMain.FromJsonStr<T>(Json, false);
                Dto = json;
                return json;
            }
            catch (System.Exception e)
            {
                // Keeps logs short: a 100-char body logs as its first 64 chars plus "...", and a
                // null Json logs as just "...".
                var jsonSnapshot = Json?.Length < 64 ? Json : Json?.Substring(0, 64) + "...";
                var logMsg = $"Failed to parse Response JSON to {typeof(T).FullName}: {jsonSnapshot}";
                Log.Warn(logMsg, e);

                // The rethrown message omits the JSON snippet, which only goes to the warning log.
                var excMsg = $"Failed to parse Response JSON to {typeof(T).FullName}";
                throw new System.Exception(excMsg, e);
            }
        }
    }

	public class AuthResponse : HttpResponse
	{
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public string Json { get; private set; }
        public FaultDto FaultDto { get; private set; }

        protected virtual void OnJsonOk() { }
        protected virtual void OnJsonError() { }

        public bool InitJsonOnOk()
        {
            var httpDataStream = HttpData;
            if (httpDataStream == null) throw new System.Exception("Response JSON is null");

            var reader = new ResponseReader(httpDataStream, HttpCharset);

            var json = reader.Json;
            // A body such as "e{...}" is a server fault: the "e" is stripped, the rest is parsed
            // as FaultDto, OnJsonOk is skipped, and false tells the caller the call did not
            // succeed.
            if (json.StartsWith("e"))
            {
                Json = json.Substring(1);
                FaultDto = JsonMain.FromJsonStr<FaultDto>(Json, false);
                return false;
            }

            Json = json;
            OnJsonOk();
            return true;
        }

        public void InitJsonOnError(System.Exception e)
        {
            FaultDto = new FaultDto(e);
            OnJsonError();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Common.Logging.Records;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.Model.Base.Network.HttpServer;
using Assets.Model.Base.Network.HttpServer.Utils;
using Json;
using Json.Core;

namespace Assets.Model.Base.Network.GameServer
{
    public class GameResponse<TDto> : GameResponse
    {
        public GameResponse()
        {
        }

        public TDto Dto { get; private set; }

        /// <summary>
        /// Sets the result without any server call or signature check.
        /// </summary>
        public void InitFromCache(TDto dto)
        {
            Dto = dto;
        }

        protected override void OnJsonOk()
        {
            Dto = ParseJson<TDto>();
        }

        /// <summary>
        /// On failure logs up to 64 characters of the JSON and throws without the JSON text,
        /// keeping payload out of the exception.
        /// </summary>
        protected T ParseJson<T>() where T : TDto
        {
            try
            {
                T value = JsonMain.FromJsonStr<T>(Json);
                Dto = value;
                return value;
            }
            catch (Exception e)
            {
                string jsonLimited = null;
                if (Json != null)
                {
                    jsonLimited = Json.Length < 64 ? Json : (Json.Substring(0, 64) + "...");
                }
                string msg = string.Format("Failed to parse Response JSON to {0}: {1}",
                    typeof(T).FullName, jsonLimited);
                Log.Warn(msg, e);
                string msgNew = string.Format("Failed to parse Response JSON to {0}", typeof(T).FullName);
                throw new JsonException(msgNew, e);
            }
        }
    }

    public class GameResponse : HttpResponse
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public GameResponse()
        {
        }

        public string Json { get; private set; }

        public FaultDto FaultDto { get; private set; }

        protected virtual void OnJsonOk()
        {
        }

        protected virtual void OnJsonError(GameRequest request)
        {
        }

        /// <summary>
        /// Returns true for a normal reply, false for a server fault. Throws on missing data, on a
        /// bad signature (unless disabled) and on NoResponseInCache.
        /// </summary>
        public bool InitJsonOnOk(GameRequest request)
        {
            var stream = HttpData;
            if (stream == null)
            {
                throw new Exception("Response JSON is null");
            }
            var reader = new ResponseReader(stream, HttpCharset);
            if (!request.SignatureVerificationOnResponseDisabled
                && !reader.IsValid("RESPONSE_SIGNATURE_SECRET", request.SignatureSeed))
            {
                throw new ClientLogicException("Invalid response signature");
            }
            // A leading "e" marks a fault reply; the rest is a FaultDto in JSON.
            if (reader.Json.StartsWith("e"))
            {
                Json = reader.Json.Substring(1);
                FaultDto = JsonMain.FromJsonStr<FaultDto>(Json);
                if (FaultDto.ErrorCode == ErrorCode.NoResponseInCache)
                {
                    throw new ClientLogicException(ErrorCode.NoResponseInCache, FaultDto.Message);
                }
                OnJsonError(request);
                return false;
            }
            else
            {
                Json = reader.Json;
                OnJsonOk();
                return true;
            }
        }

        /// <summary>
        /// Builds a FaultDto from a local failure so callers handle it like a server fault.
        /// </summary>
        public void InitJsonOnError(GameRequest request, List<CommandAction> actions, Exception e)
        {
            var log = new LogCommandResult(request, this, actions, e);
            FaultDto = new FaultDto(log, e);
            OnJsonError(request);
        }
    }
}

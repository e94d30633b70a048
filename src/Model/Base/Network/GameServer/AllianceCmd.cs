/*
 * Command bases for alliance calls come in three shapes: no payload and no result, a payload only,
 * or a payload plus a result. Each Init builds an AllianceRequest and stores it as the command's
 * Request. On success BaseAllianceCmd checks the response's FullAllianceRefresh flag and calls
 * OnOkFull or OnOkPartial. The two-type form forwards Response.Value to typed overloads of those
 * hooks.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.HttpServer.Failover;
using Assets.Dependencies.Logging;
using Json;

namespace Assets.Model.Base.Network.GameServer
{
    public class AllianceCmd : BaseAllianceCmd<Void, Void>
    {
        protected AllianceRequest<Void> Init(string method)
        {
            // Void marks "no payload"; OnSending later sends a bare AllianceRequestDto for it.
            var request = new AllianceRequest<Void>(method, null);
            Request = request;
            return request;
        }
    }

    public class AllianceCmd<TIn> : BaseAllianceCmd<TIn, Void>
    {
        protected AllianceRequest<TIn> Init(string method, TIn data)
        {
            var request = new AllianceRequest<TIn>(method, data);
            Request = request;
            return request;
        }
    }

    public class AllianceCmd<TIn, TOut> : BaseAllianceCmd<TIn, TOut>
    {
        protected AllianceRequest<TIn> Init(string method, TIn data)
        {
            var request = new AllianceRequest<TIn>(method, data);
            Request = request;
            return request;
        }

        protected virtual void OnOkFull(TOut output) { }
        protected virtual void OnOkPartial(TOut output) { }

        /// <summary>
        /// Sealed: subclasses override the typed overloads instead, which receive Response.Value.
        /// </summary>
        protected sealed override void OnOkFull()
        {
            OnOkFull(Response.Value);
        }

        protected sealed override void OnOkPartial()
        {
            OnOkPartial(Response.Value);
        }
    }

    public abstract class BaseAllianceCmd<TIn, TOut> : BaseGameCmd<AllianceRequest<TIn>, AllianceResponse<TOut>>
    {
        protected BaseAllianceCmd()
        {
            // Exposed through Category, so every alliance command reports the Alliance event
            // category.
            EventCategory = EventCategory.Alliance;
        }

        protected virtual void OnOkFull() { }
        protected virtual void OnOkPartial() { }

        protected sealed override void OnOk()
        {
            if (Response.FullAllianceRefresh) OnOkFull();
            else OnOkPartial();
        }
    }

    public class AllianceRequest<TValue> : GameRequest<AllianceRequestDto>
    {
        static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public TValue Value { get; private set; }

        public AllianceRequest(string method, TValue value) : base(method)
        {
            Value = value;
        }

        protected override void OnSending()
        {
            // Only logged: the request still goes out, with that DTO nested under "o" of another
            // AllianceRequestDto.
            if (Value is AllianceRequestDto) Log.ErrorFormat("The value must not be AllianceRequestDto type: {0}", Value.GetType().Name);

            // For Void the base DTO is sent with no "o" field; any other type goes under "o".
            AllianceRequestDto dto = typeof(TValue) == typeof(Void)
                ? new AllianceRequestDto()
                : new AllianceRequestDto<TValue> {
                    Value = Value
                };
            // Must run before the AllianceNotes lookup below, which keys on the AllianceId this
            // call leaves on the dto.
            AppModel.ServerAllianceRequestResponse.InitRequestDto(dto);

            var allianceNote = AppModel.AllianceNotes[dto.AllianceId];
            // Routes the request to the segment recorded for that alliance.
            SetSegment(allianceNote.SegmentId);

            Dto = dto;
            // Serialized last, once the dto is fully filled.
            Json = JsonMain.ToJsonStr(dto, false);
        }
    }
}

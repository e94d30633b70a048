using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;

namespace Assets.Model.Base.Network.GameServer
{
    public class MessagesRequest<TValue> : GameRequest<MessagesDto>
    {
        public MessagesRequest(string method, TValue value)
            : base(method)
        {
            Value = value;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public TValue Value { get; private set; }

        /// <summary>
        /// Builds the body at send time, so the purged read and removed ids are the ones pending at
        /// that moment.
        /// </summary>
        protected override void OnSending()
        {
            if (Value is MessagesDto)
            {
                Log.ErrorFormat("The value must not be MessagesRequest type: {0}", Value.GetType().Name);
            }

            // Void gives a bare MessagesDto; any other type wraps Value.
            MessagesDto messageRequest = typeof (TValue) == typeof (Void)
                ? new MessagesDto()
                : new MessagesDto<TValue> {Value = Value};
            using (UserReadContext userContext = AppModel.ReadUser())
            {
                messageRequest.KnownUserRevision = userContext.Revision;
                messageRequest.MessagesMarkAsReadIds = userContext.Messages.PurgeReadMessages();
                messageRequest.MessagesRemoveIds = userContext.Messages.PurgeRemovedMessages();
                messageRequest.ConversationsMarkAsReadIds = new List<long>();
            }

            Dto = messageRequest;
            Json = JsonMain.ToJsonStr(messageRequest);
        }
    }
}

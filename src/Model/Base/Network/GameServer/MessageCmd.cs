using System.Collections.Generic;
using Assets.Model.Base.Common;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Network.GameServer.Dto;

namespace Assets.Model.Base.Network.GameServer
{
    public abstract class MessageCmd : MessageCmd<Void>
    {
        protected MessageCmd()
        {
        }

        /// <summary>
        /// For commands with no input value; the request body still carries the message sync fields
        /// added in OnSending.
        /// </summary>
        protected MessagesRequest<Void> Init(string method)
        {
            var request = new MessagesRequest<Void>(method, null);
            Request = request;
            return request;
        }
    }

    public abstract class MessageCmd<TIn> : BaseGameCmd<MessagesRequest<TIn>, MessageResponse>
    {
        protected MessageCmd()
        {
        }

        protected MessagesRequest<TIn> Init(string method, TIn data)
        {
            var request = new MessagesRequest<TIn>(method, data);
            Request = request;
            return request;
        }

        protected virtual void OnOk(UserEditContext user, List<Message> result)
        {
        }

        /// <summary>
        /// Stores the returned messages in the repository before the subclass hook sees them.
        /// </summary>
        protected sealed override void OnOk()
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                user.Messages.Repository.Set(Response.Dto);
                OnOk(user, Response.Dto);
            }
        }
    }
}

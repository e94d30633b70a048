using System.Collections.Generic;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Network.GameServer.Dto;

namespace Assets.Model.Base.Network.GameServer
{
    public class MessageResponse : GameResponse<List<Message>>
    {
        public MessageResponse()
        {
        }

        /// <summary>
        /// On a fault, puts back the read and removed message ids purged while sending, so they are
        /// sent again.
        /// </summary>
        protected override void OnJsonError(GameRequest request)
        {
            // The cast requires the request to derive from GameRequest<MessagesDto>, as
            // MessagesRequest does.
            MessagesDto dto = ((GameRequest<MessagesDto>) request).Dto;
            if (!AppModel.IsActive || dto == null)
            {
                return;
            }

            using (UserEditContext user = AppModel.EditUser())
            {
                if (dto.MessagesMarkAsReadIds != null)
                {
                    user.Messages.UndoPurgeReadMessages(dto.MessagesMarkAsReadIds);
                }
                if (dto.MessagesRemoveIds != null)
                {
                    user.Messages.UndoPurgeRemovedMessages(dto.MessagesRemoveIds);
                }
            }
        }
    }
}

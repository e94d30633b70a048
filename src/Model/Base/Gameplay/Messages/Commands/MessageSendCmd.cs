using Assets.Model.Base.Gameplay.Messages.Data;

namespace Assets.Model.Base.Gameplay.Messages.Commands
{
    /// <summary>
    /// Sends a private message; the server answers with the message as stored, which joins the
    /// conversation.
    /// </summary>
    public class MessageSendCmd : ReceiveMessagesCmd<Message>
    {
        public MessageSendCmd(Message message)
            : base("MessageSend", message)
        {
        }
    }
}

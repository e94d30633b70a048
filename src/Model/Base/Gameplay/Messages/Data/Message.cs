namespace Assets.Model.Base.Gameplay.Messages.Data
{
    /// <summary>
    /// One mail item, a report or a private message: the header is the mailbox state (id, read),
    /// the body is what the message says.
    /// </summary>
    public class Message : IUpdatable<Message>
    {
        [Json("h")] public MessageHeader Header;
        [Json("b")] public MessageBody Body;

        /// <summary>
        /// True for a report that carries a battle result.
        /// </summary>
        public bool HasBattleResultData
        {
            get { return Body != null && Body.BattleResult != null; }
        }

        public void Update(UserEditContext user, Message other)
        {
            Header = other.Header;
            Body = other.Body;
        }

        public int CalcHash()
        {
            return Header == null ? 0 : Header.Id.GetHashCode() * 2 + (Header.IsRead ? 1 : 0);
        }
    }
}

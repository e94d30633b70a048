namespace Assets.Model.Base.Gameplay.Messages.Data
{
    /// <summary>
    /// Mailbox state of a message; RefUserId names the user a report is about, if any.
    /// </summary>
    public class MessageHeader
    {
        [Json("i")] public long Id;
        [Json("r")] public bool IsRead;
        [Json("u")] public long? RefUserId;
        [Json("v")] public long Revision;
    }
}

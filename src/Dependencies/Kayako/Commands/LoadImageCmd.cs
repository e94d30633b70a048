using KayakoRestApi.Core.Tickets;

namespace Assets.Dependencies.Kayako.Commands
{
    /// <summary>
    /// Fetches one attachment by attachment, post and ticket id and hands it to the support model.
    /// </summary>
    public class LoadImageCmd : BaseKayakoCmd
    {
        public LoadImageCmd(ISupport support,int attachmentId, int postId, int ticketId) 
            : base("Kayako.LoadImage")
        {
            _attachmentId = attachmentId;
            _postId = postId;
            _ticketId = ticketId;
            _support = support;
        }

        private readonly int _attachmentId;
        private readonly int _postId;
        private readonly int _ticketId;
        private readonly ISupport _support;

        protected override void Action()
        {
            TicketAttachment attachment = _support.Client.Extensions.GetAttachmentById(_attachmentId, _postId, _ticketId);
            // A null result is dropped silently; the command still reports OK.
            if (attachment != null)
            {
                _support.AttachmentWasLoaded(attachment);
            }
        }
    }
}

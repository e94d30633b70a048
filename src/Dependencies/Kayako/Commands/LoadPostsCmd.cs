using System.Collections.Generic;
using KayakoRestApi.Core.Tickets;

namespace Assets.Dependencies.Kayako.Commands
{
    /// <summary>
    /// Loads one ticket's posts for the user and passes them to the support model.
    /// </summary>
    public class LoadPostsCmd : BaseKayakoCmd
    {
        private readonly ISupport _support;
        private readonly int _ticketId;
        private readonly int _userId;
        private readonly int? _knownPostId;

        public LoadPostsCmd(ISupport support, int ticketId, int userId, int? knownPostId = null) : base("GetPosts")
        {
            _support = support;
            _ticketId = ticketId;
            _userId = userId;
            _knownPostId = knownPostId;
        }

        protected override void Action()
        {
            // The optional known post id is passed through unchanged; null when omitted.
            List<TicketPost> posts = _support.Client.Extensions.GetTicketPosts(_ticketId, _userId, _knownPostId);
            _support.UpdateTicketPosts(_ticketId, posts);
        }
    }
}

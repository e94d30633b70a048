using System.Collections.Generic;
using Assets.Model.Base;
using Assets.ViewModel.Base;
using KayakoRestApi.Core.Tickets;

namespace Assets.Dependencies.Kayako.Commands
{
    /// <summary>
    /// Creates a ticket in the manager's department as the manager's user, then records it as read.
    /// </summary>
    public class CreateTicketCmd : BaseKayakoCmd
    {
        private readonly ISupport _support;
        private readonly string _subject;
        private readonly string _message;
        private readonly string _breadcrumbs;
        private readonly Dictionary<string, string> _metadata;
        private readonly int _typeId;
        private readonly string _lang;

        public CreateTicketCmd(ISupport support, string subject, string message, int typeId, string lang, string breadcrumbs, Dictionary<string, string> metadata) : base("CreateTicket")
        {
            _support = support;
            _subject = subject;
            _message = message;
            _typeId = typeId;
            _breadcrumbs = breadcrumbs;
            _metadata = metadata;
            _lang = lang;
        }

        protected override void Action()
        {
            KayakoSupportManager manager = AppViewModel.KayakoSupport;
            var ticket = _support.Client.Extensions.CreateTicket(manager.Department, _subject, _message, manager.User, _typeId, _lang, _metadata, _breadcrumbs);
            // The network call stays on the worker; the ticket list and settings are touched only
            // on the main thread.
            AppModel.MainThread.DispatchOrEnqueue("Kayako.CreateTicket", () =>
            {
                _support.UpdateTickets(ticket);
                AddTicketToRead(ticket);
            });
        }

        /// <summary>
        /// Stores the new ticket's last post id as known, so LoadUserCmd does not count the
        /// player's own ticket as unread. Any existing entry is overwritten. Needs a non-null
        /// LastPost.
        /// </summary>
        private static void AddTicketToRead(Ticket ticket)
        {
            Dictionary<int, int> knownPostsDict = AppModel.Settings.KnownPostsIds ?? new Dictionary<int, int>();
            if (knownPostsDict.ContainsKey(ticket.Id))
            {
                knownPostsDict[ticket.Id] = ticket.LastPost.Id;
            }
            else
            {
                knownPostsDict.Add(ticket.Id, ticket.LastPost.Id);
            }

            // Written back so that a freshly created dictionary is stored when settings had none.
            AppModel.Settings.KnownPostsIds = knownPostsDict;
        }
    }
}

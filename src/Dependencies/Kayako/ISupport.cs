/*
 * Callback contract for a support view: it exposes the client and receives updated knowledgebase
 * categories, tickets, ticket posts, user data, loaded attachments and the unread count.
 */
using System.Collections.Generic;
using KayakoRestApi.Core.Knowledgebase;
using KayakoRestApi.Core.Tickets;

namespace Assets.Dependencies.Kayako
{
    public interface ISupport
    {
        KayakoClient Client
        {
            get;
        }

        void UpdateKnowledgebase(KnowledgebaseCategory knowledgebase);
        void UpdateTickets(Ticket ticket);
        /// <summary>
        /// Tickets and posts each have a single-item and a list overload.
        /// </summary>
        void UpdateTickets(List<Ticket> tickets);
        void UpdateTicket(int ticketId);
        void UpdateTicketPosts(int ticketId, List<TicketPost> posts);
        void UpdateTicketPosts(int ticketId, TicketPost post);
        void UpdateUser(UserData user);
        void AttachmentWasLoaded(TicketAttachment attachment);
        void UpdateUnreadCount(int count);
    }
}

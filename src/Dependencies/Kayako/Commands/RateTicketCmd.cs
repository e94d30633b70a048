using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Network.GameServer.Dto;
using KayakoRestApi.Core.Tickets;
using UnityEngine;

namespace Assets.Dependencies.Kayako.Commands
{
    /// <summary>
    /// Rates a ticket with an optional comment; on success refreshes the ticket and adds the
    /// returned post.
    /// </summary>
    public class RateTicketCmd : BaseKayakoCmd
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ISupport _support;
        private readonly int _ticketId;
        private readonly int _userId;
        private readonly int _rating;
        private readonly string _comment;

        public RateTicketCmd(ISupport support, int ticketId, int userId, int rating, string comment = null) :
            base("RateTicket")
        {
            _support = support;
            _ticketId = ticketId;
            _userId = userId;
            _rating = rating;
            // Null or empty comments become "-", so a non-empty comment is always sent.
            _comment = !string.IsNullOrEmpty(comment) ? comment : "-";
        }

        protected override void Action()
        {
            var post = _support.Client.Extensions.RateTicket(_ticketId, _userId, _rating, _comment);
            // A null post updates nothing and the command still reports OK.
            if (post != null)
            {
                _support.UpdateTicket(_ticketId);
                _support.UpdateTicketPosts(_ticketId, post);
            }
        }

        /// <summary>
        /// Only logs; the base still raises Notifier.OnError afterwards.
        /// </summary>
        protected override void OnError(FaultDto dto)
        {
            Log.Error("Kayako, rate ticket error", dto.Exception);
        }
    }
}

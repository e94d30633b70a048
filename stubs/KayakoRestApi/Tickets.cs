// Stands in for the ticket and user types of the Kayako support desk's REST client library
// (KayakoRestApi.Core.Tickets): plain data, filled from the local support store (SupportStore).
using System;
using System.Collections.Generic;

namespace KayakoRestApi.Core.Tickets
{
    /// <summary>
    /// A support ticket as the client sees it. Posts are not filled by the store; the client loads
    /// them with GetTicketPosts. LastPost is the last loaded post, or the one the store sent.
    /// </summary>
    public class Ticket
    {
        private TicketPost _lastPost;

        public int Id { get; set; }
        public string Subject { get; set; }
        public int TypeId { get; set; }
        public bool IsClosed { get; set; }
        public bool NeedRate { get; set; }
        public bool IsRead { get; set; }
        public int? KnownPostId { get; set; }
        public List<TicketPost> Posts { get; set; }

        public TicketPost LastPost
        {
            get { return Posts != null && Posts.Count > 0 ? Posts[Posts.Count - 1] : _lastPost; }
            set { _lastPost = value; }
        }
    }

    public class TicketPost
    {
        public int Id { get; set; }
        public string Contents { get; set; }
        public DateTime DateTime { get; set; }
        /// <summary>
        /// True for a reply written by the support staff.
        /// </summary>
        public bool IsAdministrator { get; set; }
        public bool IsSurveyComment { get; set; }
        public int Rating { get; set; }
        public int RateTicketId { get; set; }
        public bool HasAttachments { get; set; }
        public List<TicketAttachment> Attachments { get; set; }
    }

    public class TicketAttachment
    {
        public int Id { get; set; }
        public int TicketId { get; set; }
        public int TicketPostId { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// The file's bytes in Base64.
        /// </summary>
        public string Contents { get; set; }
    }

    public class TicketType
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }

    /// <summary>
    /// The desk user the device signs in as, with the department and ticket types it may use.
    /// </summary>
    public class UserData
    {
        public int UserId { get; set; }
        public int DepartmentId { get; set; }
        public List<TicketType> TicketTypes { get; set; }
    }
}

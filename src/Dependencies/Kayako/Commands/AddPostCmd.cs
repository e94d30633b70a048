using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay;
using KayakoRestApi.Core.Tickets;

namespace Assets.Dependencies.Kayako.Commands
{
    /// <summary>
    /// Adds a reply to a ticket, optionally with one file, and passes the resulting post to the
    /// support model.
    /// </summary>
    public class AddPostCmd : BaseKayakoCmd
    {
        private readonly ISupport _support;
        private readonly int _ticketId;
        private readonly string _message;
        private readonly int _userId;
        private readonly string _filename;

        public AddPostCmd(ISupport support, int ticketId, string message, int userId, string filename = null) : base("AddPost")
        {
            _support = support;
            _ticketId = ticketId;
            _message = message;
            _userId = userId;
            _filename = filename;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override void Action()
        {
            TicketPost post = _support.Client.Extensions.AddPost(_ticketId, _userId, _message);
            // A null post stops the command without an exception, so the base still reports OK and
            // the screen gets no post.
            if (post == null)
            {
                Log.Error("Error at adding new post");
                return;
            }

            if (!string.IsNullOrEmpty(_filename))
            {
                // A failed attachment leaves the post without attachments; the text reply is still
                // delivered.
                TicketAttachment attachment = AddAttachment(post.Id);
                if (attachment != null)
                {
                    post.Attachments = new[] {attachment}.ToList();
                    post.HasAttachments = true;
                }
            }

            _support.UpdateTicketPosts(_ticketId, post);
        }

        /// <summary>
        /// Returns null when the file is missing or reading or uploading throws; errors are logged
        /// as warnings, never rethrown.
        /// </summary>
        private TicketAttachment AddAttachment(int postId)
        {
            try
            {
                if (!File.Exists(_filename))
                {
                    return null;
                }

                string filename = Path.GetFileName(_filename);
                byte[] data = File.ReadAllBytes(_filename);
                // The whole file is held in memory and sent as Base64, which is a third larger: 3
                // MB becomes 4 MB.
                return _support.Client.Extensions.AddAttachment(_ticketId, postId, _userId, filename, Convert.ToBase64String(data));
            }
            catch (Exception e)
            {
                Log.Warn(e);
            }

            return null;
        }
    }
}

using System.Collections.Generic;
using Assets.Model.Base.Gameplay;

namespace Assets.Dependencies.Kayako.Commands
{
    /// <summary>
    /// Sends metadata and breadcrumbs for an existing ticket; nothing is passed to the support
    /// model, so only the notifier signals the outcome.
    /// </summary>
    public class UpdateMetadataCmd : BaseKayakoCmd
    {
        private readonly ISupport _support;
        private readonly Dictionary<string, string> _metadata;
        private readonly string _breadcrumbs;
        private readonly int _userId;
        private readonly int _ticketId;

        public UpdateMetadataCmd(ISupport support, Dictionary<string, string> metadata, string breadcrumbs, int userId, int ticketId) : base("UpdateMetadata")
        {
            _support = support;
            _metadata = metadata;
            _breadcrumbs = breadcrumbs;
            _userId = userId;
            _ticketId = ticketId;
        }

        /// <summary>
        /// The call takes ticket id before user id, the reverse of the constructor.
        /// </summary>
        protected override void Action() { _support.Client.Extensions.UpdateMetadata(_ticketId, _userId, _metadata, _breadcrumbs); }
    }
}

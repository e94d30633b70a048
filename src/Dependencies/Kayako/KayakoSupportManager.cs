/*
 * Keeps the client-side state of a help-desk conversation (user and department ids, ticket types,
 * tickets with their posts, the FAQ tree, the unread-reply count and a pending image path) and
 * drives server requests through command objects. Each action method builds a command that is
 * given this manager, blocks the waiting view while it starts and unblocks it when it finishes.
 * The explicit ISupport members store incoming tickets, posts, user data and attachments, then
 * enqueue the matching event so views can refresh. Read tracking combines each ticket's IsRead
 * flag, the KnownPostsIds map persisted in settings, and UnreadCount.
 */
namespace Assets.Dependencies.Kayako
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using Assets.Dependencies.Build;
	using Assets.Dependencies.Kayako.Commands;
	using Assets.Dependencies.Logging;
	using Assets.Model.Base;
	using Assets.Model.Base.Common.Events;
	using Assets.Model.Base.Gameplay.Login;
	using Assets.Model.Base.Network.GameServer;
	using Assets.ViewModel.Base;
	using Assets.ViewModel.Base.Common.Navigation;
	using KayakoRestApi.Core.Knowledgebase;
	using KayakoRestApi.Core.Tickets;

	public class KayakoSupportManager : ISupport
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so it is shared by every instance; LeaveBreadcrumbs adds to it and CreateTicket
        /// sends its text with each new ticket.
        /// </summary>
        private static readonly Breadcrumb<string> Breadcrumbs = new Breadcrumb<string>(30);
        private string _appId;
        /// <summary>
        /// Rebuilt by UpdateMetadata just before CreateTicket sends it, and set to null by Reset.
        /// </summary>
        private Dictionary<string, string> _metadata;
        /// <summary>
        /// Path of the image picked for the next post; AddPost sends it and clears it once its
        /// command finishes.
        /// </summary>
        private string _imagePath;
        public readonly KayakoClient Client;
        public EventNoExcept OnUserUpdated = new EventNoExcept();
        public EventNoExcept OnTicketsUpdated = new EventNoExcept();
        public EventNoExcept<int> OnTicketUpdated = new EventNoExcept<int>();
        public EventNoExcept<int> OnPostsUpdated = new EventNoExcept<int>();
        public EventNoExcept OnAttachmentUpdated = new EventNoExcept();
        public EventNoExcept<int> OnRateStatusUpdated = new EventNoExcept<int>();
        /// <summary>
        /// Raised only from UpdateUnreadCount, and only while AppModel.IsActive.
        /// </summary>
        public UserEvent OnReplyCountChange = new UserEvent("SupportManager.OnReplyCountChange");

        /// <summary>
        /// Set when LoadUserCmd reports success in InitConversion, and cleared by Reset.
        /// </summary>
        public bool IsInited;
        /// <summary>
        /// Static switch: when false, OpenSupportForm and OpenFaqForm fall back to the
        /// AppViewModel.Support views.
        /// </summary>
        public static bool CanUse;

        public KayakoSupportManager()
        {
            // The client is keyed by the device GUID and takes its API key, secret and URL from
            // BuildSettings, using REST requests.
            Client = new KayakoClient(
                AppModel.Settings.DeviceGuid,
                BuildSettings.KayakoApiKey,
                BuildSettings.KayakoSecretKey,
                BuildSettings.KayakoUrl,
                null,
                ApiRequestType.Rest);

            SupportNativeManager.Init();
        }

        #region ISupport

        void ISupport.UpdateTickets(List<Ticket> tickets)
        {
            // Replaces the whole list, so posts loaded onto the previous Ticket objects are no
            // longer reachable through Tickets.
            Tickets = tickets;
            OnTicketsUpdated.Enqueue();
        }

        void ISupport.UpdateTicketPosts(int ticketId, List<TicketPost> posts)
        {
            // An empty batch is ignored so that Max below never runs on an empty list, which would
            // throw.
            if (Tickets == null || posts == null || posts.Count == 0)
            {
                return;
            }

            var ticket = Tickets.FirstOrDefault(item => item.Id == ticketId);

            if (ticket == null)
            {
                return;
            }

            // An empty or missing list is replaced by the batch; otherwise the batch is appended
            // as given, without the id check done by the single-post overload.
            if (ticket.Posts == null || ticket.Posts.Count == 0)
            {
                ticket.Posts = posts;
            }
            else
            {
                ticket.Posts.AddRange(posts);
            }

            // Sorting by ascending id makes the highest id the KnownPostId, which TryLoadPosts
            // passes to LoadPostsCmd.
            ticket.Posts.Sort(PostsSort);

            ticket.KnownPostId = ticket.Posts.Max(item => item.Id);
            ticket.IsRead = true;

            // The settings map of ticket id to last seen post id is updated on the main thread. A
            // known ticket whose stored id differs is updated and lowers UnreadCount by one, e.g.
            // stored {7: 40} with last post 42 becomes {7: 42} and a count of 3 becomes 2; a
            // ticket seen for the first time is only recorded.
            AppModel.MainThread.DispatchOrEnqueue("Kayako.UpdateTicketPosts", () =>
            {
                var ids = AppModel.Settings.KnownPostsIds ?? new Dictionary<int, int>();

                if (ids.ContainsKey(ticket.Id))
                {
                    if (ids[ticket.Id] != ticket.LastPost.Id)
                    {
                        ids[ticket.Id] = ticket.LastPost.Id;
                        UpdateUnreadCount(UnreadCount - 1);
                    }
                }
                else
                {
                    ids.Add(ticket.Id, ticket.LastPost.Id);
                }

                // Assigned back so that a dictionary created above is stored in settings as well.
                AppModel.Settings.KnownPostsIds = ids;
            });

            // Enqueued right away, so listeners may run before the dispatched settings update
            // does.
            OnPostsUpdated.Enqueue(ticketId);
        }

        void ISupport.UpdateTicketPosts(int ticketId, TicketPost post)
        {
            if (Tickets == null || post == null)
            {
                return;
            }

            var ticket = Tickets.FirstOrDefault(item => item.Id == ticketId);

            if (ticket == null)
            {
                return;
            }

            if (ticket.Posts == null)
            {
                ticket.Posts = new List<TicketPost> {post};
            }
            else
            {
                // A post whose id is already present is skipped with a warning, but the list is
                // still sorted and KnownPostId recomputed.
                if (!ticket.Posts.Exists(item => item.Id == post.Id))
                {
                    ticket.Posts.Add(post);
                }
                else
                {
                    Log.Warn("Post already exists");
                }
            }

            ticket.Posts.Sort(PostsSort);
            ticket.KnownPostId = ticket.Posts.Max(item => item.Id);

            // A survey comment means the rating is done, so NeedRate is cleared; UpdateRateStatus
            // also marks the ticket closed.
            if (post.IsSurveyComment)
            {
                UpdateRateStatus(ticketId, false);
            }

            OnPostsUpdated.Enqueue(ticketId);
        }

        void ISupport.UpdateUser(UserData user)
        {
            if (user == null)
            {
                return;
            }

            // The integer id sent with post, rating and load commands; it is separate from the
            // string UserId set by SetUserId.
            User = user.UserId;
            Department = user.DepartmentId;
            TicketTypes = user.TicketTypes;

            OnUserUpdated.Enqueue();
        }

        void ISupport.AttachmentWasLoaded(TicketAttachment attachment)
        {
            // Attachments with no contents or no file name are dropped without any event.
            if (attachment.Contents == null || string.IsNullOrEmpty(attachment.FileName))
            {
                return;
            }

            // Shown on the main thread, since the callback may arrive on another thread.
            AppModel.MainThread.DispatchOrEnqueue("SaveAttachment", () =>
            {
                SupportNativeManager.ShowImage(attachment);
            });
        }

        #endregion

        #region Props

        KayakoClient ISupport.Client
        {
            get
            {
                return Client;
            }
        }

        public int User { get; private set; }
        public int Department { get; private set; }

        public List<Ticket> Tickets { get; private set; }
        public List<TicketType> TicketTypes { get; private set; }

        public KnowledgebaseCategory Faq { get; private set; }

        public int UnreadCount { get; private set; }

        public string UserId { get; private set; }

        public bool HasAttachemt
        {
            get
            {
                return !string.IsNullOrEmpty(_imagePath);
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// Must run before LoadFaq, which sends _appId.
        /// </summary>
        public void Init()
        {
            _appId = AppModel.Settings.AppBundleName;
        }

        /// <summary>
        /// User, Department, Faq and UnreadCount also survive; only the session's string id,
        /// attachment, metadata and init flag are cleared.
        /// </summary>
        public void Reset()
        {
            // keep Tickets, etc after Logout

            UserId = null;
            _imagePath = null;
            _metadata = null;

            IsInited = false;
        }

        /// <summary>
        /// Refuses to run off the main thread. Otherwise, with CanUse false it shows the Support
        /// conversation view instead. When the game is active it closes popups and opens the form;
        /// when it is not, it sets the auth option to Support and asks login to restart. In both of
        /// these last two cases the conversation show is reported to advertising.
        /// </summary>
        public void OpenSupportForm()
        {
            if (!AppModel.MainThread.IsCurrent)
            {
                Log.Error("Cannot open Support Form not from Main Thread!");
                return;
            }

            if (!CanUse)
            {
                AppViewModel.Support.ShowConversation();
                return;
            }

            if (AppModel.IsActive)
            {
                AppViewModel.CloseAllPopups();
                AppViewModel.Forms.Open(FormType.SupportForm);
            }
            else
            {
                AppModel.Auth.Option = AuthOption.Support;
                AppViewModel.Login.RequestRestart();
            }

            AppModel.Advertising.ReportConversationShow();
        }

        public void OpenFaqForm()
        {
            if (!AppModel.MainThread.IsCurrent)
            {
                Log.Error("Cannot open Faq Form not from Main Thread!");
                return;
            }

            // The FAQ form is used only when CanUse is true and the FAQ root has at least one
            // article or subcategory; otherwise the Support FAQ section is shown.
            if (CanShowFaq())
            {
                AppViewModel.Forms.Open(FormType.FaqForm, AppViewModel.KayakoSupport.Faq);
                AppModel.Advertising.ReportFaqShow();
            }
            else
            {
                AppViewModel.Support.ShowFaqSection();
            }
        }

        public void SetUserId(string userId)
        {
            UserId = userId;
        }

        /// <summary>
        /// Loads the user with bundle name, two-letter device language, device GUID and UserId.
        /// IsInited is set only from the success handler, while action runs from the finish handler
        /// after the view is unblocked, so callers can check IsInited to learn the outcome.
        /// </summary>
        public void InitConversion(Action action)
        {
            new LoadUserCmd(
                    this,
                    AppModel.Settings.AppBundleName,
                    AppModel.Settings.GetDeviceCulture().TwoLetterISOLanguageName,
                    AppModel.Settings.DeviceGuid,
                    UserId)
                .IfStarting(
                    cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                .IfOk(
                    cmd => IsInited = true)
                .IfFinished(cmd =>
                {
                    AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);

                    if (action != null)
                    {
                        action();
                    }
                })
                .Execute();
        }

        public void TryLoadPosts(Ticket ticket)
        {
            // Requests posts after the ticket's KnownPostId; ticket must not be null.
            new LoadPostsCmd(this, ticket.Id, User, ticket.KnownPostId)
                .IfStarting(
                    cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                .IfFinished(
                    cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                .Execute();
        }

        public void LoadFaq(string lang)
        {
            new LoadFaqCmd(this, _appId, lang).Execute();
        }

        public void CreateTicket(string subject, string message, int type)
        {
            // Rebuilt first so the metadata reflects the current player and login at the moment
            // the ticket is created.
            UpdateMetadata();

            new CreateTicketCmd(
                    this,
                    subject,
                    message,
                    type,
                    AppModel.Settings.GetDeviceCulture().TwoLetterISOLanguageName,
                    Breadcrumbs.ToString(),
                    _metadata)
                .IfStarting(
                    cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                .IfFinished(
                    cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                .Execute();
        }

        public void AddPost(int ticketId, string message)
        {
            // _imagePath may be null when no image is attached.
            new AddPostCmd(this, ticketId, message, User, _imagePath)
                .IfStarting(
                    cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                .IfFinished(
                    cmd =>
                    {
                        AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                        ClearAttachment();
                    })
                .Execute();
        }

        public void RateTicket(int ticketId, int rating, string comment = null)
        {
            if (Tickets == null)
            {
                return;
            }

            var ticket = Tickets.FirstOrDefault(item => item.Id == ticketId);
            // Only a known, closed ticket can be rated, and only with a rating from 0 to 5
            // inclusive; anything else returns silently, e.g. a rating of 6.
            if (ticket == null || !ticket.IsClosed)
            {
                return;
            }

            if (rating < 0 || rating > 5)
            {
                return;
            }

            new RateTicketCmd(this, ticketId, User, rating, comment)
                .IfStarting(
                    cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                .IfFinished(
                    cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                .Execute();
        }

        public void MarkAsUnread(int ticketId)
        {
            if (Tickets == null)
            {
                return;
            }

            var ticket = Tickets.FirstOrDefault(item => item.Id == ticketId);
            if (ticket == null)
            {
                return;
            }

            // The count rises only when the ticket was read, so repeated calls count once; the
            // tickets event still fires each time the ticket is found.
            if (ticket.IsRead)
            {
                ticket.IsRead = false;

                UpdateUnreadCount(UnreadCount + 1);
            }

            OnTicketsUpdated.Enqueue();
        }

        public void UpdateRateStatus(int ticketId, bool status)
        {
            if (Tickets == null)
            {
                return;
            }

            var ticket = Tickets.FirstOrDefault(item => item.Id == ticketId);
            if (ticket == null)
            {
                return;
            }

            ticket.NeedRate = status;
            // The ticket is marked closed whichever status is given.
            ticket.IsClosed = true;

            OnRateStatusUpdated.Enqueue(ticketId);
            OnTicketsUpdated.Enqueue();
        }

        public static void LeaveBreadcrumbs(string breadcrumb)
        {
            Breadcrumbs.LeaveBreadcrumb(breadcrumb);
        }

        /// <summary>
        /// The subcategories of a FAQ category; empty when it has none.
        /// </summary>
        public List<KnowledgebaseCategory> GetFaqCategoriesForParentCategory(KnowledgebaseCategory category)
        {
            // Returns the category's own list rather than a copy, so changes by a caller alter the
            // FAQ tree.
            return category == null || category.Subcategories == null ? new List<KnowledgebaseCategory>() : category.Subcategories;
        }

        /// <summary>
        /// The articles listed in a FAQ category; empty when it has none.
        /// </summary>
        public List<KnowledgebaseArticle> GetFaqArticlesForCategory(KnowledgebaseCategory category)
        {
            // Like the method above, this hands out the category's own list.
            return category == null || category.Articles == null ? new List<KnowledgebaseArticle>() : category.Articles;
        }

        /// <summary>
        /// Returns null both when no tickets are loaded and when the id is unknown; otherwise it
        /// returns the ticket's own post list.
        /// </summary>
        public List<TicketPost> GetPostsByTicketId(int id)
        {
            if (Tickets == null)
            {
                return null;
            }

            var ticket = Tickets.FirstOrDefault(item => item.Id == id);
            return ticket == null ? null : ticket.Posts;
        }

        public Ticket GetTicketForPost(int postId)
        {
            // Scans every post of every ticket and returns the first ticket that holds the id.
            return Tickets == null
                ? null
                : Tickets.FirstOrDefault(item => item.Posts != null && item.Posts.Any(post => post.Id == postId));
        }

        public void ChooseAttachment(Action onError)
        {
            // The image picker opens only after media permission is held or granted; onError runs
            // if it is denied.
            CallWithRequestPermission(SupportNativeManager.ChooseImage, onError);
        }

        public void SetAttachment(string path)
        {
            _imagePath = path;
            OnAttachmentUpdated.Enqueue();
            Log.InfoFormat("KayakoSupportManager. Set attachment [path={0}]", path);
        }

        public void ClearAttachment()
        {
            _imagePath = null;
            OnAttachmentUpdated.Enqueue();
        }

        public void LoadAttachment(int attachmentId, int postId, int ticketId, Action onError)
        {
            // The load command is built and run only once permission is held or granted.
            CallWithRequestPermission(() =>
            {
                new LoadImageCmd(this, attachmentId, postId, ticketId)
                    .IfStarting(
                        cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                    .IfFinished(
                        cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                    .Execute();
            },
            onError);
        }

        public void UpdateKnowledgebase(KnowledgebaseCategory knowledgebase)
        {
            Faq = knowledgebase;
        }

        public void UpdateTickets(Ticket ticket)
        {
            if (ticket == null)
            {
                return;
            }

            // A ticket is added only if no ticket with its id exists; an existing entry is kept,
            // not replaced, and then no event fires.
            if (Tickets == null)
            {
                Tickets = new List<Ticket> { ticket };

                OnTicketsUpdated.Enqueue();
            }
            else
            {
                if (!Tickets.Exists(item => item.Id == ticket.Id))
                {
                    Tickets.Add(ticket);

                    OnTicketsUpdated.Enqueue();
                }
            }
        }

        public void UpdateTicket(int ticketId)
        {
            if (Tickets == null)
            {
                return;
            }

            var ticket = Tickets.FirstOrDefault(item => item.Id == ticketId);
            if (ticket == null)
            {
                return;
            }

            // Clears only NeedRate; closed and read state are left unchanged.
            ticket.NeedRate = false;

            OnTicketUpdated.Enqueue(ticket.Id);
        }

        public void UpdateUnreadCount(int count)
        {
            // Setting the same value does nothing; a new value is stored even while inactive, but
            // the change event then is not raised.
            if (UnreadCount == count)
            {
                return;
            }

            UnreadCount = count;

            if (AppModel.IsActive)
            {
                OnReplyCountChange.Enqueue();
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Player id, sector name, level, map position (or "undefined") and deposit count, plus
        /// segment id, are added only while the game is active. Server, social id and email come
        /// from the current device user when present, and version and app name are always added.
        /// The keys are distinct, so Dictionary.Add never meets a duplicate.
        /// </summary>
        private void UpdateMetadata()
        {
            var metaData = new Dictionary<string, string>();

            if (AppModel.IsActive)
            {
                using (var context = AppModel.ReadUserOrUseCurrent())
                {
                    metaData.Add("PlayerId", context.Id.ToString());
                    metaData.Add("Name", context.Sector.Name);
                    metaData.Add("Level", context.Experience.Level.ToString());
                    metaData.Add("Coordinates", context.MapPos == null ? "undefined" : context.MapPos.ToString());
                    metaData.Add("DepositsCount", context.Stats.Deposits.Count.ToString());
                }

                metaData.Add("SegmentId", AppModel.Settings.GameServer.Segments.CurrentId.ToString());
            }

            var deviceUser = AppModel.Auth.GetCurrent();
            if (deviceUser != null)
            {
                var clusterId = AppModel.Auth.GetCurrentClusterId();
                if (clusterId != null)
                {
                    metaData.Add("ServerId", clusterId.Value.ToString());
                }

                if (deviceUser.Credentials != null)
                {
                    metaData.Add("SocialId", deviceUser.Credentials.Id.ToString());
                }

                if (deviceUser.GlobalCredentials != null)
                {
                    metaData.Add("Email", deviceUser.GlobalCredentials.Email);
                }
            }

            metaData.Add("Version", BuildSettings.ClientVersion);
            metaData.Add("AppName", BuildSettings.BundleIdentifier);

            _metadata = metaData;
        }

        /// <summary>
        /// Orders posts by ascending id, e.g. ids 12 and 5 sort as 5 then 12; a null left post
        /// sorts first, then a null right one sorts last.
        /// </summary>
        private static int PostsSort(TicketPost left, TicketPost right)
        {
            if (left == null)
            {
                return -1;
            }

            if (right == null)
            {
                return 1;
            }

            return left.Id.CompareTo(right.Id);
        }

        private bool CanShowFaq()
        {
            // Requires CanUse, a loaded FAQ, and at least one article or subcategory at its root.
            return CanUse && Faq != null &&
                ((Faq.Articles != null && Faq.Articles.Count > 0) ||
                (Faq.Subcategories != null && Faq.Subcategories.Count > 0));
        }

        private void CallWithRequestPermission(Action onSuccess, Action onError)
        {
            if (onSuccess == null)
            {
                return;
            }

            // With permission already held, onSuccess runs at once on the calling thread;
            // otherwise it runs from the permission callback only if access is granted, and
            // onError runs on denial when one is given.
            if (SupportNativeManager.HasPermissions())
            {
                onSuccess();
            }
            else
            {
                SupportNativeManager.RequestPermissions(
                    (granted) =>
                    {
                        if (granted)
                        {
                            onSuccess();
                        }
                        else if (onError != null)
                        {
                            onError();
                        }
                    });
            }
        }

        #endregion
    }
}

// Stands in for the help desk server behind the Kayako support desk's REST client library: a small
// local support store kept in JSON files. The desk's own files are in the folder the KayakoUrl setting
// names (a folder path, taken under the resources folder when relative, or a file:// URL); what the
// client writes goes under the player's data folder (Application.persistentDataPath/support).
//   desk.json            the desk's: {"DepartmentId": 1, "TicketTypes": [{"Id": 1, "Title": "..."}]}
//   faq.json, faq.LANG.json  the desk's: {"Categories": [{"Id", "Title",
//                        "ParentKnowledgebaseCategoryId"}], "Articles": [{"Subject", "ContentsText",
//                        "Categories": [ids]}]}; ids from 1, 0 is the root; faq.LANG.json is read
//                        first when it exists
//   users.json           written here: the desk users, found by game user id or device guid
//   tickets.json         written here: tickets with their posts and attachments. The staff answer
//                        by adding a post with "IsAdministrator": true, and close a ticket with
//                        "IsClosed": true ("NeedRate": true asks the player for a rating).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using KayakoRestApi.Core.Knowledgebase;
using KayakoRestApi.Core.Tickets;

namespace KayakoRestApi
{
    /// <summary>
    /// The desk calls of KayakoClient.Extensions. Each call reads the files, changes them and writes
    /// them back under one lock, so calls from several threads do not mix.
    /// </summary>
    public class SupportStore
    {
        private static readonly object Gate = new object();
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            WriteIndented = true
        };

        private readonly string _url;

        public SupportStore(string url)
        {
            _url = url;
        }

        #region Users

        /// <summary>
        /// input is the JSON of the device: guid, um (game user id), nick. The user is found by
        /// game user id, else by device guid, else added.
        /// </summary>
        public UserData GetUser(string input)
        {
            string guid, um, nick;
            using (var doc = JsonDocument.Parse(input))
            {
                guid = Text(doc.RootElement, "guid");
                um = Text(doc.RootElement, "um");
                nick = Text(doc.RootElement, "nick");
            }

            lock (Gate)
            {
                var users = Read<List<StoredUser>>("users.json");
                var user = users.FirstOrDefault(u => !string.IsNullOrEmpty(um) && u.Um == um)
                    ?? users.FirstOrDefault(u => !string.IsNullOrEmpty(guid) && u.Guid == guid);
                if (user == null)
                {
                    user = new StoredUser { Id = users.Count == 0 ? 1 : users.Max(u => u.Id) + 1, Guid = guid };
                    users.Add(user);
                }

                user.Um = string.IsNullOrEmpty(um) ? user.Um : um;
                user.Nick = nick ?? user.Nick;
                Write("users.json", users);

                var desk = Read<DeskFile>("desk.json");
                return new UserData { UserId = user.Id, DepartmentId = desk.DepartmentId, TicketTypes = desk.TicketTypes };
            }
        }

        #endregion

        #region Tickets

        public List<Ticket> GetTickets(int userId, int departmentId)
        {
            lock (Gate)
            {
                return Read<List<StoredTicket>>("tickets.json")
                    .Where(t => t.UserId == userId && t.DepartmentId == departmentId)
                    .Select(t => t.ToTicket())
                    .ToList();
            }
        }

        public Ticket CreateTicket(int departmentId, string subject, string message, int userId, int typeId, string lang, Dictionary<string, string> metadata, string breadcrumbs)
        {
            lock (Gate)
            {
                var tickets = Read<List<StoredTicket>>("tickets.json");
                var ticket = new StoredTicket
                {
                    Id = tickets.Count == 0 ? 1 : tickets.Max(t => t.Id) + 1,
                    UserId = userId,
                    DepartmentId = departmentId,
                    TypeId = typeId,
                    Subject = subject,
                    Language = lang,
                    Metadata = metadata,
                    Breadcrumbs = breadcrumbs
                };
                ticket.Posts.Add(new TicketPost { Id = NextPostId(tickets), Contents = message, DateTime = DateTime.UtcNow });
                tickets.Add(ticket);
                Write("tickets.json", tickets);
                return ticket.ToTicket();
            }
        }

        public void UpdateMetadata(int ticketId, int userId, Dictionary<string, string> metadata, string breadcrumbs)
        {
            lock (Gate)
            {
                var tickets = Read<List<StoredTicket>>("tickets.json");
                var ticket = Find(tickets, ticketId, userId);
                ticket.Metadata = metadata;
                ticket.Breadcrumbs = breadcrumbs;
                Write("tickets.json", tickets);
            }
        }

        /// <summary>
        /// The ticket's posts in order; with knownPostId only those of a higher id.
        /// </summary>
        public List<TicketPost> GetTicketPosts(int ticketId, int userId, int? knownPostId)
        {
            lock (Gate)
            {
                return Find(Read<List<StoredTicket>>("tickets.json"), ticketId, userId).Posts
                    .Where(p => knownPostId == null || p.Id > knownPostId.Value)
                    .ToList();
            }
        }

        public TicketPost AddPost(int ticketId, int userId, string message)
        {
            return Post(ticketId, userId, new TicketPost { Contents = message });
        }

        /// <summary>
        /// Adds the player's rating as a survey comment and stops asking for one.
        /// </summary>
        public TicketPost RateTicket(int ticketId, int userId, int rating, string comment)
        {
            return Post(ticketId, userId, new TicketPost { Contents = comment, IsSurveyComment = true, Rating = rating });
        }

        /// <summary>
        /// contents is the file in Base64.
        /// </summary>
        public TicketAttachment AddAttachment(int ticketId, int postId, int userId, string fileName, string contents)
        {
            lock (Gate)
            {
                var tickets = Read<List<StoredTicket>>("tickets.json");
                var post = Find(tickets, ticketId, userId).Posts.First(p => p.Id == postId);
                var ids = tickets.SelectMany(t => t.Posts).Where(p => p.Attachments != null).SelectMany(p => p.Attachments).Select(a => a.Id);
                var attachment = new TicketAttachment
                {
                    Id = ids.DefaultIfEmpty(0).Max() + 1,
                    TicketId = ticketId,
                    TicketPostId = postId,
                    FileName = fileName,
                    Contents = contents
                };
                post.Attachments = post.Attachments ?? new List<TicketAttachment>();
                post.Attachments.Add(attachment);
                post.HasAttachments = true;
                Write("tickets.json", tickets);
                return attachment;
            }
        }

        /// <summary>
        /// Null when the ticket, post or attachment is not in the store.
        /// </summary>
        public TicketAttachment GetAttachmentById(int attachmentId, int postId, int ticketId)
        {
            lock (Gate)
            {
                return Read<List<StoredTicket>>("tickets.json")
                    .Where(t => t.Id == ticketId)
                    .SelectMany(t => t.Posts)
                    .Where(p => p.Id == postId && p.Attachments != null)
                    .SelectMany(p => p.Attachments)
                    .FirstOrDefault(a => a.Id == attachmentId);
            }
        }

        #endregion

        #region Knowledgebase

        /// <summary>
        /// The store folder holds one app's desk, so appId picks nothing.
        /// </summary>
        public List<KnowledgebaseCategory> GetKnowledgebaseCategories(string appId, string lang)
        {
            return ReadFaq(lang).Categories ?? new List<KnowledgebaseCategory>();
        }

        public List<KnowledgebaseArticle> GetKnowledgebaseArticles(string appId, string lang)
        {
            return ReadFaq(lang).Articles ?? new List<KnowledgebaseArticle>();
        }

        #endregion

        #region Helpers

        private TicketPost Post(int ticketId, int userId, TicketPost post)
        {
            lock (Gate)
            {
                var tickets = Read<List<StoredTicket>>("tickets.json");
                var ticket = Find(tickets, ticketId, userId);
                post.Id = NextPostId(tickets);
                post.DateTime = DateTime.UtcNow;
                ticket.Posts.Add(post);
                if (post.IsSurveyComment)
                {
                    ticket.NeedRate = false;
                }

                Write("tickets.json", tickets);
                return post;
            }
        }

        private FaqFile ReadFaq(string lang)
        {
            lock (Gate)
            {
                var name = "faq." + lang + ".json";
                return Read<FaqFile>(!string.IsNullOrEmpty(lang) && File.Exists(Path.Combine(Folder, name)) ? name : "faq.json");
            }
        }

        private static StoredTicket Find(List<StoredTicket> tickets, int ticketId, int userId)
        {
            var ticket = tickets.FirstOrDefault(t => t.Id == ticketId && t.UserId == userId);
            if (ticket == null)
            {
                throw new InvalidOperationException("The support store has no ticket " + ticketId + " of user " + userId);
            }

            return ticket;
        }

        private static int NextPostId(List<StoredTicket> tickets)
        {
            return tickets.SelectMany(t => t.Posts).Select(p => p.Id).DefaultIfEmpty(0).Max() + 1;
        }

        private static string Text(JsonElement root, string key)
        {
            JsonElement value;
            return root.TryGetProperty(key, out value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }

        /// <summary>
        /// The folder the setting names; only a local folder, as the stand-in goes to no network.
        /// </summary>
        private string Folder
        {
            get
            {
                if (string.IsNullOrEmpty(_url))
                {
                    throw new InvalidOperationException("No support store folder set (KayakoUrl)");
                }

                Uri uri;
                if (!Uri.TryCreate(_url, UriKind.Absolute, out uri))
                {
                    return Path.GetFullPath(Path.Combine(UnityEngine.Resources.RootPath, _url));
                }

                if (!uri.IsFile)
                {
                    throw new NotSupportedException("KayakoUrl must name a local support store folder: " + _url);
                }

                return uri.LocalPath;
            }
        }

        /// <summary>
        /// The player's data folder for the files written here, the desk's folder for its own.
        /// </summary>
        private string PathOf(string name)
        {
            return name == "users.json" || name == "tickets.json"
                ? Path.Combine(UnityEngine.Application.persistentDataPath, "support", name)
                : Path.Combine(Folder, name);
        }

        private T Read<T>(string name) where T : new()
        {
            var path = PathOf(name);
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options) : new T();
        }

        private void Write<T>(string name, T value)
        {
            var path = PathOf(name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(value, Options));
            File.Copy(path + ".tmp", path, true);
            File.Delete(path + ".tmp");
        }

        #endregion

        #region Files

        private class DeskFile
        {
            public int DepartmentId;
            public List<TicketType> TicketTypes = new List<TicketType>();
        }

        private class FaqFile
        {
            public List<KnowledgebaseCategory> Categories = new List<KnowledgebaseCategory>();
            public List<KnowledgebaseArticle> Articles = new List<KnowledgebaseArticle>();
        }

        private class StoredUser
        {
            public int Id;
            public string Guid;
            public string Um;
            public string Nick;
        }

        private class StoredTicket
        {
            public int Id;
            public int UserId;
            public int DepartmentId;
            public int TypeId;
            public string Subject;
            public bool IsClosed;
            public bool NeedRate;
            public string Language;
            public Dictionary<string, string> Metadata;
            public string Breadcrumbs;
            public List<TicketPost> Posts = new List<TicketPost>();

            /// <summary>
            /// Posts stay unfilled: the client loads them with GetTicketPosts.
            /// </summary>
            public Ticket ToTicket()
            {
                return new Ticket
                {
                    Id = Id,
                    Subject = Subject,
                    TypeId = TypeId,
                    IsClosed = IsClosed,
                    NeedRate = NeedRate,
                    LastPost = Posts.LastOrDefault()
                };
            }
        }

        #endregion
    }
}

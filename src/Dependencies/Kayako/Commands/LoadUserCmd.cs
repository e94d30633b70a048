using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay;
using Json;
using KayakoRestApi.Core.Tickets;

namespace Assets.Dependencies.Kayako.Commands
{
    public class LoadUserCmd : BaseKayakoCmd
    {
        private readonly ISupport _support;
        private readonly Input _input;

        /// <summary>
        /// Input is built here, so device data and nickname are read on the creating thread when
        /// the command is made, not when it runs.
        /// </summary>
        public LoadUserCmd(ISupport support, string appId, string lang, string guid, string userId = null) : base("LoadUser")
        {
            DeviceData device = AppModel.Settings.Device;

            DeviceOSId deviceType = device == null ? DeviceOSId.None : device.DeviceType;
            string nickname = null;

            // The nickname stays null unless the app model is active.
            if (AppModel.IsActive)
            {
                using (UserReadContext user = AppModel.ReadUser())
                {
                    nickname = user.Sector.Name;
                }
            }

            _support = support;
            // With no device data both token and type are null; DeviceOSId.None also maps to a
            // null type.
            _input = new Input
            {
                Guid = guid,
                UserId = userId,
                Token = device == null ? null : device.PushNotificationsToken,
                DeviceType = deviceType == DeviceOSId.None ? null : (int?) deviceType,
                Nickname = nickname,
                AppId = appId,
                Language = lang
            };
        }

        protected override void Action()
        {
            if (_support == null) { return; }
            // The user returned here supplies the ids for the ticket query, so this must come
            // first.
            UserData user = _support.Client.Extensions.GetUser(JsonMain.ToJsonStr(_input));
            _support.UpdateUser(user);
            List<Ticket> tickets = _support.Client.Extensions.GetTickets(user.UserId, user.DepartmentId);
            AppModel.MainThread.DispatchOrEnqueue("Kayako.UpdateTickets", () =>
            {
                UpdateUnread(tickets);
                _support.UpdateTickets(tickets);
            });
        }

        /// <summary>
        /// Counts tickets whose last post differs from the stored one and came from an
        /// administrator. Example: stored 10, last post 12 by an administrator counts as unread; 12
        /// by the player does not. The map is rebuilt from the returned tickets only, so entries
        /// for missing tickets are dropped. Unknown tickets are stored at their last post and never
        /// counted.
        /// </summary>
        private void UpdateUnread(List<Ticket> tickets)
        {
            if (tickets == null) { return; }
            var knownPostsDict = AppModel.Settings.KnownPostsIds ?? new Dictionary<int, int>();
            var result = new Dictionary<int, int>();
            var startUnread = 0;
            foreach (var ticket in tickets)
            {
                // A ticket without posts has nothing unread and no post id to record.
                if (ticket.LastPost == null) { ticket.IsRead = true; continue; }
                if (knownPostsDict.ContainsKey(ticket.Id))
                {
                    ticket.IsRead = ticket.LastPost.Id == knownPostsDict[ticket.Id] || !ticket.LastPost.IsAdministrator;
                    if (!ticket.IsRead)
                    {
                        startUnread += 1;
                    }
                    // The old id is kept, so the ticket stays unread until the stored id is
                    // updated elsewhere.
                    result.Add(ticket.Id, knownPostsDict[ticket.Id]);
                }
                else
                {
                    result.Add(ticket.Id, ticket.LastPost.Id);
                }
            }
            AppModel.Settings.KnownPostsIds = result;
            _support.UpdateUnreadCount(startUnread);
        }

        /// <summary>
        /// Field attributes set the JSON keys GetUser receives; renaming one changes the request.
        /// </summary>
        public class Input
        {
            [JsonAttribute("guid")]
            public string Guid;

            [JsonAttribute("um")]
            public string UserId;

            [JsonAttribute("token")]
            public string Token;

            [JsonAttribute("type")]
            public int? DeviceType;

            [JsonAttribute("nick")]
            public string Nickname;

            [JsonAttribute("appid")]
            public string AppId;

            [JsonAttribute("lang")]
            public string Language;
        }
    }
}

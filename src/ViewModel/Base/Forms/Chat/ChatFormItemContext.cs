/*
 * Shows one chat message from a State. Set copies the message fields into properties. MarkAsRead
 * changes the shared message object itself and queues the chat model's unread update. OnClick
 * passes the author id and the State's room id to the callback held in the State.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Chat.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Chat
{
    /// <summary>
    /// One chat message in a chat list: author, text and time, read and ban marks. A click on it
    /// hands the author to the list's click callback.
    /// </summary>
    public class ChatFormItemContext : SimpleContext, ISettableContext2<ChatFormItemContext.State>
    {
        public class State
        {
            public ChatMessage Message;
            public string RoomId;
            public bool IsAllianceMessage;
            public bool Banned;
            public Action<long, string> OnClick;
        }

        public readonly LongProperty AuthorId = new LongProperty();
        public readonly StringProperty AuthorName = new StringProperty();
        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly BoolProperty IsOwn = new BoolProperty();
        public readonly BoolProperty IsRead = new BoolProperty();
        public readonly BoolProperty IsBanned = new BoolProperty();
        public readonly BoolProperty IsAllianceMessage = new BoolProperty();

        private State _state;

        public void Set(UserReadContext user, State value)
        {
            _state = value;

            var message = value.Message;
            AuthorId.Set(message.UserId);
            AuthorName.Set(message.UserName);
            Text.Set(message.Text);
            // The stored time is converted to the device's local time zone and shown in 24-hour
            // form, e.g. a local 2:05 PM shows as 14:05.
            Time.Set(message.Time.ToLocalTime().ToString("HH:mm"));
            // The message is marked as the reader's own when its author id equals the reading
            // user's id.
            IsOwn.Set(message.UserId == user.Id);
            IsRead.Set(message.IsRead);
            IsBanned.Set(value.Banned);
            IsAllianceMessage.Set(value.IsAllianceMessage);
        }

        public void MarkAsRead()
        {
            // Returns early for an unset item or a message already read, so the unread update is
            // queued only on the first change to read.
            if (_state == null || _state.Message.IsRead)
                return;

            _state.Message.IsRead = true;
            IsRead.Set(true);
            AppModel.Chat.OnUnreadUpdated.Enqueue();
        }

        public void OnClick()
        {
            // Author ids of zero or below are skipped, so such a message opens nothing on click.
            if (_state != null && _state.OnClick != null && _state.Message.UserId > 0)
                _state.OnClick(_state.Message.UserId, _state.RoomId);
        }
    }
}

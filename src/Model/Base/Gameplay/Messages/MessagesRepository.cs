/*
 * Keeps an in-memory index of conversation dialogs, keyed by the other user's id, on top of
 * message storage that subclasses supply through OnAdd, OnRemove and GetMessage. Add updates the
 * dialog first and then storage. Remove likewise updates the dialog first, because TryRemoveDialog
 * needs GetMessage to still find the message before OnRemove deletes it. Report counts and
 * grouping rely on the message traits' group ids. UserMessagesRepository keeps every message in
 * the user's message data list, censors the stored texts and builds dialogs when it is
 * constructed, and reports every request as already made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using UnityEngine;
using Assets.Model.Base.Common.Repository;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Messages
{
	public abstract class MessagesRepository : IMessagesRepository
	{
		/// <summary>
		/// Maps the other participant's user id to the dialog of messages exchanged with that user.
		/// </summary>
		readonly Dictionary<long, MessageDialog> _dialogs;

		protected static readonly ILog Log = LogManager.GetLogger(
			MethodBase.GetCurrentMethod().DeclaringType);

		protected readonly UserMessageData MessageData;
		protected readonly IMessageTraits Traits;

		public abstract long? LastKnownMessageId { get; }
		protected abstract void OnAdd(Message message, bool isNew);
		protected abstract bool OnRemove(long messageId);
		public abstract void Update(List<GroupCounter> counters, List<Message> messages);
		public abstract Message GetMessage(long id);
		
		public abstract IEnumerable<Message> Messages { get; }
		public abstract IEnumerable<Message> GetReports(AdviserTypeId adviserType);
		public abstract int GetReportsCount(AdviserTypeId adviserType);
		public abstract int GetUnreadDialogsCount();
		public abstract int GetUnreadReportsCount(AdviserTypeId adviserType);
		public abstract int GetUnreadReportsCount(params AdviserTypeId[] adviserTypes);

		public abstract bool IsConversationsRequested();
		public abstract bool IsConversationRequested(long userId);
		public abstract bool IsReportsRequested(AdviserTypeId adviserTypeId);

		protected MessagesRepository(User user)
		{
			_dialogs = new Dictionary<long, MessageDialog>();
			MessageData = user.GameData.MessageData.MustBeUpdatable();
			Traits = new NordsMessageTraits();
		}

		public void Add(Message message, bool isNew)
		{
			TryAddDialog(message);
			OnAdd(message, isNew);
		}

		public bool Remove(long messageId)
		{
			TryRemoveDialog(messageId);
			return OnRemove(messageId);
		}

		/// <summary>
		/// Only conversation messages between the current user and one other user get a dialog;
		/// counters and sort order are refreshed after each insert.
		/// </summary>
		protected void TryAddDialog(Message message)
		{
			var dialog = GetDialog(message);
			if (dialog == null)
				return;

			dialog.Messages.Add(message);
			dialog.UpdateCounters();
			dialog.SortMessages();
		}

		/// <summary>
		/// An unknown id is logged and skipped. A dialog left empty is dropped from the index;
		/// otherwise its counters and order are refreshed.
		/// </summary>
		void TryRemoveDialog(long messageId)
		{
			var message = GetMessage(messageId);
			if (message == null)
			{
				Log.ErrorFormat("TryRemoveDialog: message not found\n{0}", messageId);
				return;
			}

			var dialog = GetDialog(message);
			if (dialog == null)
				return;

			dialog.Messages.Remove(message);

			if (dialog.Messages.Count == 0)
				_dialogs.Remove(dialog.UserId);
			else
			{
				dialog.UpdateCounters();
				dialog.SortMessages();
			}
		}

		protected void ClearDialogs()
		{
			_dialogs.Clear();
		}

		/// <summary>
		/// Picks the party that is not the current user. With the current user 10, From 10 and To
		/// 42 gives key 42, and From 42 and To 10 also gives 42. If neither side is the current
		/// user, the key stays -1 and no dialog is returned. A missing dialog is created on first
		/// use.
		/// </summary>
		MessageDialog GetDialog(Message message)
		{
			if (Traits.GetGroupId(message) != (int)AdviserTypeId.Conversations)
				return null;

			if (!message.Body.UserIdFrom.HasValue || !message.Body.UserIdTo.HasValue)
				return null;

			var withUserId = -1L;

			if (AppModel.UserId == message.Body.UserIdFrom.Value)
				withUserId = message.Body.UserIdTo.Value;
			else if (AppModel.UserId == message.Body.UserIdTo.Value)
				withUserId = message.Body.UserIdFrom.Value;

			if (withUserId == -1L)
			{
				return null;
			}

			var dialog = GetDialog(withUserId);
			if (dialog == null)
			{
				_dialogs.Add(withUserId, dialog = new MessageDialog(withUserId));
			}

			return dialog;
		}

		/// <summary>
		/// Returns the dictionary's live value collection, so adding or removing dialogs while
		/// enumerating it would throw.
		/// </summary>
		public IEnumerable<MessageDialog> Dialogs
		{
			get { return _dialogs.Values; }
		}

		/// <summary>
		/// Returns null when no dialog exists for that user id.
		/// </summary>
		public MessageDialog GetDialog(long usedId)
		{
			MessageDialog dialog;
			_dialogs.TryGetValue(usedId, out dialog);
			return dialog;
		}

		/// <summary>
		/// Concatenates the reports of each given type in the order the types are passed.
		/// </summary>
		public IEnumerable<Message> GetReports(params AdviserTypeId[] adviserTypes)
		{
			return adviserTypes.SelectMany(GetReports);
		}

		/// <summary>
		/// No-op hooks; subclasses that track server state override them.
		/// </summary>
		public virtual void Set(IEnumerable<Message> messages) { }
		public virtual void MarkAsRead(Message message) { }
		public virtual void SetConversationsRequested() { }
		public virtual void SetConversationRequested(long userId) {}
		public virtual void SetReportsRequested(AdviserTypeId adviserType) {}
	}

	public class UserMessagesRepository : MessagesRepository
	{
		/// <summary>
		/// Censors each stored message's text in place and indexes the conversation messages into
		/// dialogs.
		/// </summary>
		public UserMessagesRepository(User user) : base(user)
		{
			foreach (var message in MessageData.Messages)
			{
				message.Body.Text = Assets.Model.Base.Common.ProfanityFilter.ProfanityManager.Censor(message.Body.Text);
				TryAddDialog(message);
			}
		}

		public override long? LastKnownMessageId
		{
			get { return null; }
		}

		public override IEnumerable<Message> Messages
		{
			get { return MessageData.Messages; }
		}

		/// <summary>
		/// Rebuilds the whole dialog index from the stored message list.
		/// </summary>
		public override void Update(List<GroupCounter> counters, List<Message> messages)
		{
			ClearDialogs();

			foreach (var message in MessageData.Messages)
			{
				TryAddDialog(message);
			}
		}

		protected override void OnAdd(Message message, bool isNew)
		{
			MessageData.Messages.Add(message);
		}

		protected override bool OnRemove(long messageId)
		{
			// Removes every entry with that id and reports whether at least one was found.
			return MessageData.Messages.RemoveAll(m => m.Header.Id == messageId) > 0;
		}

		public override int GetReportsCount(AdviserTypeId adviserType)
		{
			return MessageData.Messages.Count(message => (int)adviserType == Traits.GetGroupId(message));
		}

		public override int GetUnreadDialogsCount()
		{
			return Dialogs.Count(dialog => dialog.UnreadCount > 0);
		}

		public override int GetUnreadReportsCount(AdviserTypeId adviserType)
		{
			return MessageData.Messages.Count(message => !message.Header.IsRead && (int)adviserType == Traits.GetGroupId(message));
		}

	    public override int GetUnreadReportsCount(params AdviserTypeId[] adviserTypes)
	    {
            return MessageData.Messages.Count(message => !message.Header.IsRead && adviserTypes.Contains((AdviserTypeId)Traits.GetGroupId(message)));
        }
		
		/// <summary>
		/// The reversed order puts the most recently appended message first.
		/// </summary>
		public override IEnumerable<Message> GetReports(AdviserTypeId group)
		{
			return MessageData.Messages
				.Where(message => (int) group == Traits.GetGroupId(message))
				.Reverse();
		}

		/// <summary>
		/// List.Find returns null when no message has that id.
		/// </summary>
		public override Message GetMessage(long id)
		{
			return MessageData.Messages.Find(m => m.Header.Id == id);
		}

		/// <summary>
		/// Every message is held locally, so the request checks here always return true.
		/// </summary>
		public override bool IsConversationsRequested()
		{
			return true;
		}

		public override bool IsConversationRequested(long userId)
		{
			return true;
		}

		public override bool IsReportsRequested(AdviserTypeId adviserTypeId)
		{
			return true;
		}

	}
}

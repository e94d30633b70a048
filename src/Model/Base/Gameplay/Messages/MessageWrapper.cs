/*
 * Builds the current user's message log: it turns game events (VIP renewal, finished research,
 * arriving trade payloads) into messages, stores them through the repository and tracks which
 * messages have been read or removed. Every add, removal or read change goes through the
 * repository and then queues change notifications. Read and removed ids are also recorded in the
 * inherited id sets, so the Apply methods can replay those sets onto a repository later. Removal
 * and read marking both keep the repository's per-user dialogs in step by refreshing their
 * counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Messages;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Units.Payloads;
using Assets.Model.Base.Gameplay.Users;
using UnityEngine;
using Assets.Model.Base.Common.ProfanityFilter;

namespace Assets.Model.Base.Gameplay.Messages
{
	public class MessageWrapper : MessageWrapperReadonly
	{
		public MessageWrapper(User user) : base(user) { }

		public MessagesRepository Repository { get { return MessagesRepository; } }

		/// <summary>
		/// Puts back ids into the read set; the two methods below do the same for removed ids and
		/// read global-message ids.
		/// </summary>
		public void UndoPurgeReadMessages(IEnumerable<long> readMessages)
		{
			foreach (var messageId in readMessages)
				ReadMessageIds.Add(messageId);
		}

		public void UndoPurgeRemovedMessages(IEnumerable<long> removedMessages)
		{
			foreach (var messageId in removedMessages)
				RemovedMessageIds.Add(messageId);
		}
		
		public void UndoPurgeReadGlobalMessages(IEnumerable<int> readGlobalMessages)
		{
			foreach (var messageId in readGlobalMessages)
				ReadGlobalMessagesIds.Add(messageId);
		}

		public void VipStatusContinued(int itemId, bool success)
		{
			var type = success ? MessageTypeId.VipContinuationSucceded : MessageTypeId.VipContinuationFailed;
			
			// Sender id 0 and recipient the current user; the message carries only the VIP item id
			// beyond its type and time.
			var msg = NewMessage(type, AppModel.ServerTime.UtcNow, 0, AppModel.UserId);
			msg.Body.VipActivatorId = itemId;

			AddMessage(msg);
		}

		public void TechnologyResearched(int typeId, int level, DateTime time)
		{
			// Built without NewMessage, so UserIdFrom and UserIdTo stay unset and the repository
			// never places this message in a dialog.
			var msg = new Message
			{
				Header = new MessageHeader(),
				Body = new MessageBody
				{
					TypeId = MessageTypeId.TechnologyResearched,
					TechnologyId = typeId,
					TechnologyLevel = level,
					Time = time
				}
			};

			AddMessage(msg);
		}

		/// <summary>
		/// Adds up to two messages, one for resources and one for a drawing part; a payload with
		/// neither part adds nothing.
		/// </summary>
		public void TradingPayloadArrived(DateTime now, long fromUserId, long toUserId, TradingPayload payload)
		{
			if (payload.Resources != null)
			{
				var msg = NewMessage(MessageTypeId.ResourcesArrived, now, fromUserId, toUserId);
				msg.Body.Resources = payload.Resources;

				AddMessage(msg);
			}

			if (payload.DrawingPart != null)
			{
				var msg = NewMessage(MessageTypeId.DrawingPartArrived, now, fromUserId, toUserId);
				msg.Body.DrawingPart = payload.DrawingPart;

				AddMessage(msg);
			}
		}
		
		private Message NewMessage(MessageTypeId typeId, DateTime time, long fromUserId, long toUserId, long? allianceId = null)
		{
			return new Message
			{
				Header = new MessageHeader(),
				Body = new MessageBody
				{
					TypeId = typeId,
					Time = time,
					
					UserIdFrom = fromUserId,
					UserIdTo = toUserId,

					AllianceId = allianceId
				}
			};
		}

		/// <summary>
		/// Censors the text, takes the next id from the counter and stores the message unread. The
		/// id is assigned before Repository.Add and the counter is bumped only afterwards: with
		/// NextMesssageId at 5 the message gets id 5 and the counter becomes 6.
		/// </summary>
		public void AddMessage(Message message)
		{
			message.Body.Text = ProfanityManager.Censor(message.Body.Text);
			message.Header.Id = Data.NextMesssageId;
			message.Header.Revision = UserReadContext.Current.Revision;
			message.Header.IsRead = false;

			Repository.Add(message, true);
			Data.NextMesssageId++;

			OnMessagesAdded.Enqueue();
			OnMessagesChanged.Enqueue();
		}

		public void RemoveMessage(long messageId)
		{
			if (RemoveMessageInternal(messageId))
				OnMessagesChanged.Enqueue();
		}

		/// <summary>
		/// The Contains check keeps the list free of duplicates, but the change notification is
		/// queued even when the id was already listed.
		/// </summary>
		public void AddToBlackList(long userId)
		{
			if (!Data.BlackList.Contains(userId))
				Data.BlackList.Add(userId);

			OnBlackListChanged.Enqueue();
		}

		public void RemoveFromBlackList(long userId)
		{
			Data.BlackList.Remove(userId);
			OnBlackListChanged.Enqueue();
		}

		/// <summary>
		/// Records the id as removed only when the repository actually held that message.
		/// </summary>
		bool RemoveMessageInternal(long messageId)
		{
			if (Repository.Remove(messageId))
			{
				RemovedMessageIds.Add(messageId);
				return true;
			}

			return false;
		}

		public void RemoveDialog(long withUserId)
		{
			var dialog = Repository.GetDialog(withUserId);
			if (dialog == null) return;

			// The ids are copied into a list first, because each removal also takes the message
			// out of dialog.Messages, and changing that collection while enumerating it would
			// throw.
			var ids = dialog.Messages.Select(m => m.Header.Id).ToList();
            foreach (var id in ids)
            {
                RemoveMessageInternal(id);
            }

			OnMessagesChanged.Enqueue();
		}

		public void MarkGlobalMessageAsRead(int globalMessagesId)
		{
			// The change is raised only when Add reports a new id; the global unread list is
			// trimmed either way, if one is loaded.
			var needMarkRead = ReadGlobalMessagesIds.Add(globalMessagesId);
			if (GameData.GlobalMessagesData != null)
				GameData.GlobalMessagesData.UnreadMessageIds.Remove(globalMessagesId);
			
			if (needMarkRead)
				OnMessagesChanged.Enqueue();
		}

		/// <summary>
		/// An unknown id gives a null message, which the private overload ignores.
		/// </summary>
		public void MarkMessageAsRead(long messageId)
		{
			var message = Repository.GetMessage(messageId);
			MarkMessageAsRead(message);
		}

    	public void MarkMessagesAsRead(IList<long> messageIds)
    	{
    		// Loads every matching message up front, then marks each one; only messages that were
    		// unread refresh their dialog's counters and set the changed flag, so one notification
    		// covers the whole batch.
    		var messages = Repository.Messages.Where(m => messageIds.Contains(m.Header.Id)).ToList();
    		var changed = false;
			foreach (var message in messages)
				if (MarkMessageAsReadImpl(message))
				{
					var dialog = Repository.Dialogs.FirstOrDefault(d => d.Messages.Contains(message));
					if (dialog != null)
						dialog.UpdateCounters();

					changed = true;
				}

			if (changed)
				OnMessagesChanged.Enqueue();
		}

		/// <summary>
		/// Dialog lookup scans every dialog for the one holding this message; messages outside
		/// conversations have none, and their counters are not refreshed here.
		/// </summary>
		void MarkMessageAsRead(Message message)
		{
			if (message == null) return;

			var result = MarkMessageAsReadImpl(message);

			if (result)
			{
				var dialog = Repository.Dialogs.FirstOrDefault(d => d.Messages.Contains(message));

				if (dialog != null)
					dialog.UpdateCounters();

				OnMessagesChanged.Enqueue();
			}
		}

		public void MarkDialogAsRead(long withUserId)
		{
			var dialog = Repository.GetDialog(withUserId);
			if (dialog == null) return;

			// MarkMessageAsReadImpl is called before the current value is consulted, so every
			// message in the dialog is marked even after the first change has set the result to
			// true.
			var result = dialog.Messages.Aggregate(false, (current, message) =>
			                                              MarkMessageAsReadImpl(message) ? true : current);

			if (result)
			{
				dialog.UpdateCounters();
				OnMessagesChanged.Enqueue();
			}
		}

		/// <summary>
		/// Already-read messages return false, so callers use the result to decide whether counters
		/// and notifications need updating.
		/// </summary>
		bool MarkMessageAsReadImpl(Message message)
		{
			if (message.Header.IsRead)
				return false;

			message.Header.IsRead = true;
			Repository.MarkAsRead(message);
			ReadMessageIds.Add(message.Header.Id);
			return true;
		}

		public void ApplyReadMessages()
		{
			foreach (var messageId in ReadMessageIds)
			{
				var message = Repository.GetMessage(messageId);
				MarkMessageAsRead(message);
			}
		}

		public void ApplyDeletedMessages()
		{
			foreach (var messageId in RemovedMessageIds)
			{
				RemoveMessageInternal(messageId);
			}
		}

		/// <summary>
		/// Checks each loaded global message against the recorded read ids and marks the matching
		/// ones read, which drops them from the current unread list.
		/// </summary>
		public void ApplyReadGlobalMessages()
		{
			foreach (var message in GlobalMessages)
			{
				if (ReadGlobalMessagesIds.Contains(message.Id))
					MarkGlobalMessageAsRead(message.Id);
			}
		}

		public void SetGlobalMessages(List<GlobalMessage> gMessages)
		{
			GlobalMessages = gMessages;
		}
	}
}

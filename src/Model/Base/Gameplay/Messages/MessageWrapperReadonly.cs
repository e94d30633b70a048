using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Messages
{
	/// <summary>
	/// Read side of the player's mailbox: the repository, the black list, the news, and the read
	/// and removed ids waiting to go to the server with the next request (m, z, y).
	/// </summary>
	public class MessageWrapperReadonly
	{
		public readonly UserEvent OnMessagesAdded = new UserEvent("Messages.OnMessagesAdded");
		public readonly UserEvent OnMessagesChanged = new UserEvent("Messages.OnMessagesChanged");
		public readonly UserEvent OnBlackListChanged = new UserEvent("Messages.OnBlackListChanged");

		protected readonly UserGameData GameData;
		protected readonly MessagesRepository MessagesRepository;

		protected readonly HashSet<long> ReadMessageIds = new HashSet<long>();
		protected readonly HashSet<long> RemovedMessageIds = new HashSet<long>();
		protected readonly HashSet<int> ReadGlobalMessagesIds = new HashSet<int>();

		protected MessageWrapperReadonly(User user)
		{
			GameData = user.GameData.MustBeUpdatable();
			MessagesRepository = new UserMessagesRepository(user);
			GlobalMessages = new List<GlobalMessage>();
		}

		protected UserMessageData Data
		{
			get { return GameData.MessageData; }
		}

		public IMessagesRepository Repository
		{
			get { return MessagesRepository; }
		}

		public IList<long> BlackList
		{
			get { return Data.BlackList; }
		}

		/// <summary>
		/// The news of the last sign-in.
		/// </summary>
		public List<GlobalMessage> GlobalMessages { get; protected set; }

		public bool IsRead(GlobalMessage message)
		{
			return ReadGlobalMessagesIds.Contains(message.Id) || GameData.GlobalMessagesData == null
			       || !GameData.GlobalMessagesData.UnreadMessageIds.Contains(message.Id);
		}

		public int GetGlobalMessagesUnreadCount()
		{
			return GlobalMessages.Count(m => !IsRead(m));
		}

		/// <summary>
		/// Takes the ids read since the last request; UndoPurgeReadMessages puts them back when the
		/// request fails.
		/// </summary>
		public List<long> PurgeReadMessages()
		{
			var ids = ReadMessageIds.ToList();
			ReadMessageIds.Clear();
			return ids;
		}

		public List<long> PurgeRemovedMessages()
		{
			var ids = RemovedMessageIds.ToList();
			RemovedMessageIds.Clear();
			return ids;
		}

		public List<int> PurgeReadGlobalMessages()
		{
			var ids = ReadGlobalMessagesIds.ToList();
			ReadGlobalMessagesIds.Clear();
			return ids;
		}
	}
}

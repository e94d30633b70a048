/*
 * Lists global news messages as item contexts, ordered by message type, then unread before read
 * (false sorts before true), then highest id first. ReadAllState marks each listed item's message
 * as read in one edit session. It uses the items from the last refresh.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using System.Linq;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;

namespace Assets.ViewModel.Base.Forms.Settings
{
	public class NewsTabContext : RefreshableContext
	{
		public readonly Collection<NewsItemContext> NewsList = new Collection<NewsItemContext>();

		protected override void Refresh(UserReadContext user)
		{
			NewsList.Set(user.Messages.GlobalMessages
				.OrderBy(m => m.Type)
				.ThenBy(m => user.Messages.IsRead(m))
				.ThenByDescending(m => m.Id));
		}

		public void ReadAllState()
		{
			using (var user = AppModel.EditUser())
			{
				foreach (var message in NewsList)
				{
					user.Messages.MarkGlobalMessageAsRead(message.MessageId);
				}
			}
		}
	}
}

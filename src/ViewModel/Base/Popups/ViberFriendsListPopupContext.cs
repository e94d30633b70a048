/*
 * Lists the Viber contacts whose Has flag is false, one row each, and filters them by search text.
 * Refresh rebuilds the unfiltered _friends list and publishes it. Each row receives MarkAsDirty as
 * its success callback, so a successful invitation leads to a rebuild. OnSearch filters the master
 * list without changing it.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.SocialInteraction.Viber;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups.ViberFriendsListPopup;

namespace Assets.ViewModel.Base.Popups
{
	public class ViberFriendsListPopupContext : PopupContextRefreshable
	{
		public readonly Collection<ViberFriendsListItem> Friends = new Collection<ViberFriendsListItem>();
		public readonly StringProperty SearchString = new StringProperty();
		/// <summary>
		/// The unfiltered master list; Friends shows either all of it or a filtered subset.
		/// </summary>
		private readonly List<ViberFriendsListItem> _friends = new List<ViberFriendsListItem>();

		public ViberFriendsListPopupContext()
		{
		}

		protected override void Refresh(Model.Base.Gameplay.UserReadContext user)
		{
			_friends.Clear();
			foreach (var note in AppModel.Social.Viber.Notes.Get().Where(note => !note.Has))
			{
				var item = new ViberFriendsListItem();
				item.Set(note, MarkAsDirty);
				_friends.Add(item);
			}

			// A refresh resets Friends to the full list regardless of the current SearchString.
			Friends.Set(_friends);
		}

		public void OnClose()
		{
			Close(false);
		}
			
		public void OnSearch()
		{
			// Matches case-insensitively by lowercasing both sides, so the search "an" matches
			// "Anna", and an empty search matches every friend.
			Friends.Set(_friends.Where(friend => friend.Name.Value.ToLower().Contains(SearchString.Value.ToLower())));
		}
	}
}

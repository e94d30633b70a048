/*
 * Lists the user's known contacts, filtered by relation through a drop-down (all, friends or
 * enemies) and by a favorites-only checkbox. Changes to the drop-down, the checkbox, the contacts
 * or the favorite users mark the view dirty, and Refresh rebuilds the list from the current
 * filter. The drop-down listener is attached only while the view is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Misc;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.DropDown;

namespace Assets.ViewModel.Base.Forms.CommandCenter.Contacts
{
	public class ContactsContext: RefreshableContext
	{
		public readonly Collection<ContactItemContext> ContactsList = new Collection<ContactItemContext>();
		public readonly BoolProperty IsEmpty = new BoolProperty();
		public readonly DropDownContext DropDownMenu = new DropDownContext();
		public readonly BoolProperty FavoritesFilterOn = new BoolProperty();

		/// <summary>
		/// The order must match the ContactsFilter values, because the selected index is cast
		/// directly to that enum.
		/// </summary>
		private static readonly string[] FilterListNames = {
			"forms-commandCenter-contactsFilterAll",
			"forms-commandCenter-contactsFilterFriends",
			"forms-commandCenter-contactsFilterEnemies",
		};

		protected override void Initialize(UserReadContext user)
		{
			DropDownMenu.Set(FilterListNames, (int) KnownUserWrapperReadOnly.ContactsFilter.All, true);
		}
		
		protected override void OnEnabled()
		{
			DropDownMenu.OnItemSelected += MarkAsDirty;
		}

		protected override void OnDisabled()
		{
			DropDownMenu.OnItemSelected -= MarkAsDirty;
		}

		protected override void Subscribe(UserReadContext user)
		{
		    // Each subscription resets the view to show all contacts, not just favorites.
		    FavoritesFilterOn.Set(false);
			Subscriber.Enable(user.KnownUsers.OnContactsChanged);
			Subscriber.Enable(user.KnownUsers.OnFavoriteUsersChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			var filter = (KnownUserWrapperReadOnly.ContactsFilter)DropDownMenu.Index;
			// With favorites-only on, no plain contacts are passed. Otherwise, contacts that are
			// favorites are removed here, because they arrive separately in favoriteUsers.
			IEnumerable<long> contacts = !FavoritesFilterOn
				? user.KnownUsers.FilterContacts(filter).Where(userId => user.KnownUsers.GetFavoriteUser(userId) == null)
				: null;
			var favoriteUsers = user.KnownUsers.GetFavouriteUsers(filter);

			ContactsList.Set(user, contacts, favoriteUsers);
			IsEmpty.Set(ContactsList.Count == 0);
		}

		protected override void RefreshFake()
		{
			// Ten placeholder rows for design-time display.
			ContactsList.SetFake(10);
		}

		public void OnCheckBoxClick()
		{
		    FavoritesFilterOn.Set(!FavoritesFilterOn.Value);
		    MarkAsDirty();
		}
	}
}

/*
 * Shows the player's contacts as a filterable list, with favourites kept apart from regular
 * contacts. Initialize fills the relationship dropdown and restores its index from the saved
 * State. Subscribe re-arms refreshes on contact and favourite changes. Refresh then rebuilds the
 * list from the dropdown filter, the favourites-only checkbox and the search text, and updates the
 * favourites counter. Dropdown picks, checkbox clicks and searches all call MarkAsDirty to trigger
 * another refresh.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.DropDown;

using System.Linq;

using Assets.ViewModel.Base.Forms.CommandCenter.Contacts;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Misc;


namespace Assets.ViewModel.Base.Forms.MailFriends
{
    public class MailFriendsContext : FormContext<MailFriendsContext.State>
    {
        // Data
        public readonly Collection<ContactItemContext> ContactsList = new Collection<ContactItemContext>();
        public readonly StringProperty SearchText = new StringProperty();
        public readonly StringProperty FavoriteUsersCount = new StringProperty();

		// Properties
		public readonly DropDownContext DropDownMenu = new DropDownContext();
        public readonly BoolProperty FavoritesFilterOn = new BoolProperty();

		public MailFriendsContext()
		{

		}

        /// <summary>
        /// Index order matters: FillContactsList casts the dropdown index straight to
        /// ContactsFilter, so entry 0 here lines up with that enum's value 0.
        /// </summary>
        private static readonly string[] FilterListNames = 
        {
            "forms-commandCenter-contactsFilterAll",
            "forms-commandCenter-contactsFilterFriends",
            "forms-commandCenter-contactsFilterEnemies"
        };

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-commandCenter-contactsTitle");

            // The dropdown starts on entry 0 (all contacts), and a saved State then overrides it.
            DropDownMenu.Set(FilterListNames, 0, true);
            if (CurrentState != null)
            {
                DropDownMenu.SetIndex((int)CurrentState.FilterType);
            }
        }

        protected override void OnEnabled()
        {
            // Every selection in the dropdown marks the form dirty so the list is rebuilt;
            // OnDisabled removes the same handler.
            DropDownMenu.OnItemSelected += MarkAsDirty;
        }

        protected override void OnDisabled()
        {
            DropDownMenu.OnItemSelected -= MarkAsDirty;
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Reset checkbox state
            FavoritesFilterOn.Set(false);

			Subscriber.Enable(user.KnownUsers.OnContactsChanged);
			Subscriber.Enable(user.KnownUsers.OnFavoriteUsersChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
			FillContactsList(user);

            // Update fav contacts count label
            int favUsersCount = user.KnownUsers.GetFavouriteUsers(KnownUserWrapperReadOnly.ContactsFilter.All).Count();
            // With 3 favourites and a limit of 10 the label reads "3 / 10"; the count always uses
            // the All filter, whatever the dropdown shows.
            FavoriteUsersCount.Set(favUsersCount + " / " + user.KnownUsers.FavoriteUsersCurrentLimit);
        }

        private void FillContactsList(UserReadContext user)
        {
			KnownUserWrapperReadOnly.ContactsFilter filter = (KnownUserWrapperReadOnly.ContactsFilter)DropDownMenu.Index;

            // In favourites-only mode null is passed instead of regular contacts. Otherwise
            // favourites and blacklisted users are dropped here so they do not show up twice.
            var contactIds =
                FavoritesFilterOn.Value
                    ? null
					: user.KnownUsers.FilterContacts(filter)
						.Where(userId => user.KnownUsers.GetFavoriteUser(userId) == null && !user.Messages.BlackList.Contains(userId) && CheckUserIsValid(userId, SearchText.Value));

            // Favourites pass through the search filter but not the blacklist check.
            var favIds = user.KnownUsers.GetFavouriteUsers(filter)
				.Where(favUser => CheckUserIsValid(favUser.UserId, SearchText.Value));

            ContactsList.Set(user, favIds, contactIds);
        }

        /// <summary>
        /// If user contains text filter - return true, else - return false
        /// </summary>
        /// <param name="filterString"> Contains text, provided by user </param>
        private bool CheckUserIsValid(long userId, string filterString)
        {
            // Emptiness is read from SearchText.Value; both callers pass that same value as
            // filterString.
            if (string.IsNullOrEmpty(SearchText.Value))
            {
                return true;
            }
            var userNote = AppModel.UserNotes[userId];
            if (userNote == null)
            {
                // While a search is active, users with no note are hidden.
                return false;
            }
            // The match is a case-insensitive substring test on the sector name, so "alp" matches
            // "Alpha".
            return userNote.SectorName.ToLower().Contains(filterString.ToLower());
        }

        public void OnCheckBoxClick()
        {
            FavoritesFilterOn.Set(!FavoritesFilterOn.Value);
            MarkAsDirty();
        }

		public void SearchFriends()
		{
			MarkAsDirty();
		}

        public class State
        {
            /// <summary>
            /// Cast to int in Initialize to choose the dropdown entry.
            /// </summary>
            public FriendsFilterType FilterType;
        }

        public enum FriendsFilterType
        {
            All = 0,
            Friends,
            Enemies
        }
    }

}

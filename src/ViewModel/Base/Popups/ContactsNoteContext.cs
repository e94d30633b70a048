/*
 * Drives a popup for writing a note on another user and tagging that user with one favorite type.
 * Set loads the stored favorite for State.UserId, fills the comment, builds one selectable item
 * per entry of the type-title table and marks the current or default type. Item selection flows
 * back through OnSelectType into _favoriteTypeId. OnSubmit writes that type and the trimmed
 * comment through an edit context, while OnDelete writes the Removed type instead. Each then
 * clears the comment, calls the matching State callback when one is set and closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Misc;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.CommandCenter.Contacts;

namespace Assets.ViewModel.Base.Popups
{
	public class ContactsNoteContext : PopupContext<ContactsNoteContext.State>
	{
		/// <summary>
		/// Input passed in by the opener: the user the note is about and two optional callbacks. A
		/// null callback is skipped.
		/// </summary>
		public class State
		{
			public Action<FavoriteUserTypeId> OnNoteSaved;
			public Action OnNoteRemoved;
			public Int64 UserId;
		}

        /// <summary>
        /// The type that OnSubmit saves; it is changed only through OnSelectType.
        /// </summary>
        private FavoriteUserTypeId _favoriteTypeId;

		//Contextes
		public readonly BoolProperty IsVisible = new BoolProperty();
        public readonly StringProperty Comment = new StringProperty();
        public readonly BoolProperty IsRobbery = new BoolProperty();
        public readonly BoolProperty IsIntelligence = new BoolProperty();
        public readonly BoolProperty IsHelp = new BoolProperty();
        public readonly BoolProperty IsInfo = new BoolProperty();
        public readonly BoolProperty IsCooperation = new BoolProperty();
        public readonly BoolProperty IsRevenge = new BoolProperty();

        /// <summary>
        /// True only when a stored favorite exists, since only then is there a note for OnDelete to
        /// mark as removed.
        /// </summary>
        public readonly BoolProperty DeleteButtonVisibility = new BoolProperty();

        public readonly Collection<FavoriteUserTypeItemContext> FavoriteUserTypesList = new Collection<FavoriteUserTypeItemContext>();

        /// <summary>
        /// Types offered in the list, each with the localization key of its title. A type missing
        /// here gets no item, so a stored favorite of such a type is shown with no item active.
        /// </summary>
        private readonly Dictionary<int, string> _favoriteUserTypeIdTitles = new Dictionary<int, string>
        {
             {(int) FavoriteUserTypeId.Robbery,       "popups-contactsNote-noteTypeAttack"},
             {(int) FavoriteUserTypeId.Cooperation,   "popups-contactsNote-noteTypeFriend"},
             {(int) FavoriteUserTypeId.Intelligence,  "popups-contactsNote-noteTypeIntelligence"},
             {(int) FavoriteUserTypeId.Revenge,       "popups-contactsNote-noteTypeRevenge"},
             {(int) FavoriteUserTypeId.Info,          "popups-contactsNote-noteTypeInfo"},
        };

		private Int64 _userId;
		private FavoriteUser _currFavoriteUser;

        public ContactsNoteContext()
        {
        }

		protected override void Set()
		{
            _userId = CurrentState.UserId;

		    using (var ctx = AppModel.ReadUser())
		    {
		        // Null when no note exists for this user yet; that null decides the defaults below
		        // and whether delete is offered.
		        _currFavoriteUser = ctx.KnownUsers.GetFavoriteUser(_userId);

                if (_currFavoriteUser != null)
                {
                    Comment.Set(_currFavoriteUser.Comment);

                    // Runs before the list is rebuilt, so its deactivation pass touches only items
                    // left from an earlier Set, if any. The new items take their active flag from
                    // _currFavoriteUser while they are built.
                    OnSelectType(_currFavoriteUser.TypeId);
                }
            }

			FavoriteUserTypesList.Set(CleateFavoriteUserTypeList());

			if (_currFavoriteUser == null)
            {
                Comment.Set(string.Empty);

			    // New notes default to Revenge; the list is built by now, so the matching item is
			    // activated right after.
			    OnSelectType(FavoriteUserTypeId.Revenge);

			    ActivateFavoriteUserType(_favoriteTypeId);
            }
			
			DeleteButtonVisibility.Set(_currFavoriteUser != null);
			IsVisible.Set(true);
		}

		private void DeactivatePreviousType(FavoriteUserTypeId typeId)
		{
		    foreach (var favoriteUserTypeItemContext in FavoriteUserTypesList)
		    {
		        favoriteUserTypeItemContext.Deactivate();
		    }
		}

		/// <summary>
		/// Wraps every table entry in an item context bound to its type and title key, and hooks
		/// its OnSelect to OnSelectType. Select is lazy, so this runs when the list enumerates the
		/// result, after _currFavoriteUser is already loaded.
		/// </summary>
		private IEnumerable<FavoriteUserTypeItemContext> CleateFavoriteUserTypeList()
		{
		    return _favoriteUserTypeIdTitles.Select(val =>
		    {
		        var favoriteUserTypeItemContext = new FavoriteUserTypeItemContext();

		        favoriteUserTypeItemContext.Set((FavoriteUserTypeId)val.Key, val.Value);
		        favoriteUserTypeItemContext.OnSelect += OnSelectType;

		        if (_currFavoriteUser != null && (Int32)_currFavoriteUser.TypeId == val.Key)
                {
                    favoriteUserTypeItemContext.Activate();
                }

		        return favoriteUserTypeItemContext;
		    });
		}

	    private void ActivateFavoriteUserType(FavoriteUserTypeId typeId)
	    {
	        // Does nothing when no item has the type.
	        var item = FavoriteUserTypesList.FirstOrDefault(i => i.FavoriteTypeId == typeId);

	        if (item == null)
	        {
	            return;
	        }

	        item.Activate();
	    }

		public void OnSubmit()
		{
            // A null comment is saved as an empty string; otherwise surrounding whitespace is
            // trimmed.
            var comment = Comment.Value == null ? string.Empty : Comment.Value.Trim();

		    using (var ctx = AppModel.EditUser())
		    {
		        ctx.KnownUsers.MarkFavoriteUser(ctx, _userId, _favoriteTypeId, comment);
		    }

			if (CurrentState.OnNoteSaved != null)
			{
				CurrentState.OnNoteSaved(_favoriteTypeId);
			}

            Comment.Set(string.Empty);

            ClosePopup();
		}

		public void OnDelete()
		{
		    var comment = Comment.Value == null ? string.Empty : Comment.Value.Trim();

            using (var ctx = AppModel.EditUser())
            {
                // The note is not dropped outright but marked with the Removed type, still
                // carrying the current comment.
                ctx.KnownUsers.MarkFavoriteUser(ctx, _userId, FavoriteUserTypeId.Removed, comment);
            }

			Comment.Set(string.Empty);

			if (CurrentState.OnNoteRemoved != null)
			{
				CurrentState.OnNoteRemoved();
			}

			ClosePopup();
		}

		/// <summary>
		/// Clears the active flag on every item in the list, then stores the new type for OnSubmit.
		/// </summary>
		public void OnSelectType(FavoriteUserTypeId typeId)
		{
			DeactivatePreviousType(_favoriteTypeId);

			_favoriteTypeId = typeId;
		}
	}
}

/*
 * Backs one row in the contacts list, for either a plain contact id or a favorite user with a type
 * icon and comment. The row's user id drives the actions: editing the note, sending troops for
 * reinforcement, robbery or intelligence, and opening mail. Each action reads the user's note from
 * AppModel.UserNotes at call time. The troop actions pass a troop-sending state targeting this
 * user, with this user's troops pre-selected by filter.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Forms.MailDialog;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.CommandCenter.Contacts
{
	public class ContactItemContext: SimpleContext, IFakeableContext, ISettableContext2<long>, ISettableContext2<FavoriteUser>
	{
		/// <summary>
		/// The target of every action. It is set by either Set overload and is not set by SetFake.
		/// </summary>
		private long _userId;

		public readonly UserNoteContext User = new UserNoteContext();
		public readonly DropDownContext SlideMenu = new DropDownContext();

		public readonly StringProperty Comment = new StringProperty();
		public readonly BoolProperty CommentExistance = new BoolProperty();
		public readonly BoolProperty IsFavoriteUser = new BoolProperty();
		public readonly IntProperty FavUserTypeId = new IntProperty();
		public readonly BoolProperty IsFriend = new BoolProperty();

		public void Set(UserReadContext user, long userId)
		{
			// Favorite and comment flags are cleared so that a plain contact shows no note.
			_userId = userId;
			User.Set(userId);
			IsFavoriteUser.Set(false);
			CommentExistance.Set(false);
			IsFriend.Set(user.KnownUsers.IsFriend(userId));
		}

		public void Set(UserReadContext user, FavoriteUser favoriteUser)
		{
			// The id is stored before the type check. If the favorite type has no icon (-1), the
			// displayed properties keep whatever values they held before.
			_userId = favoriteUser.UserId;
			int favoriteUserTypeId = AvatarHelper.GetFavoriteUserIconTypeId(favoriteUser.TypeId);
			if (favoriteUserTypeId == -1)
			{
				return;
			}
			User.Set(favoriteUser.UserId);
			IsFavoriteUser.Set(true);
			FavUserTypeId.Set(favoriteUserTypeId);
			// Any comment other than the empty string, including whitespace, counts as existing.
			CommentExistance.Set(favoriteUser.Comment != string.Empty);
			Comment.Set(favoriteUser.Comment);
			IsFriend.Set(user.KnownUsers.IsFriend(favoriteUser.UserId));
		}

		public void SetFake()
		{
			// Placeholder data for design-time display. User id -1 and a fixed comment.
			User.Set(-1);
			IsFavoriteUser.Set(true);
			IsFriend.Set(true);
			CommentExistance.Set(true);
			Comment.Set(@"Message text!");
		}

		public void OpenNotePopup()
		{
			using (var user = AppModel.ReadUser())
			{
				// The favorite-user limit is checked against the displayed user's id. The read
				// context is disposed before any dialog or popup opens.
				if (!user.KnownUsers.CanAddFavoriteUser(User.UserId))
				{
					AppViewModel.Dialogs.OpenMessageBox(Model.Base.Common.Localization.Localizer.Instance.Localize("popup-knownUsers-limitExceeded"), Popups.DialogResult.Ok, true, null, null, null);
					return;
				}
			}
			AppViewModel.Popups.Open(PopupType.ContactsNotePopup, new ContactsNoteContext.State
				{
					UserId = _userId
				});
		}

		public void OpenTroopsSending(TroopsOrderId orderId)
		{
			// The newbie check decides whether the form opens; opening is passed as the callback.
			TroopsSendingHelper.CheckAndWarnNewbie(AppModel.UserNotes[_userId], orderId, () => AppViewModel.Forms.Open(FormType.TroopsSendingForm, GetState(orderId)));
		}

		private TroopsSendingContext.State GetState(TroopsOrderId orderId)
		{
			// Filters select all of this user's troops of every kind. No sector or bunker troops
			// are pre-selected.
			var state = new TroopsSendingContext.State
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings
				{
					OwnerId = AppModel.UserId,
					TargetId = _userId,
				},
				Filter = new TroopsFilterHelper.Filter
				{
					CategoryFilter = TroopsFilterCategories.ThisUserAll,
					KindIdfilter = TroopsKindId.All,
				},
				OrderId = orderId,
				SelectedSectorTroopsPayload = null,
				SelectedBunkerTroops = null,
			};

			return state;
		}

		public void OnReinforcement()
		{
			OpenTroopsSending(TroopsOrderId.Reinforcement);
		}

		public void OnRobbery()
		{
			// Robbery uses its own check, which receives the ready state instead of a callback.
			TroopsSendingHelper.CheckAndOpenRobbery(AppModel.UserNotes[_userId], GetState(TroopsOrderId.Robbery));
		}

		public void OnIntelligence()
		{
			OpenTroopsSending(TroopsOrderId.Intelligence);
		}

		public void OpenDialogWithIndex()
		{
			// Mail is opened only for a known note whose sector is active (Active or ActiveMoving).
			var note = AppModel.UserNotes[_userId];
			if (note == null)
			{
				return;
			}

			// This relies on enum order: every map state at or above InactiveLocked is rejected.
			if (note.MapStateId >= MapStateId.InactiveLocked)
			{
				return;
			}

			AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State
				{
					UserId = _userId
				});
		}
	}
}

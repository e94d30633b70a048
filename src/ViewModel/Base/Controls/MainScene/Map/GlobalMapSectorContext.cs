/*
 * Drives the map tile for one player sector. It refreshes on favourite-list changes, changes to
 * this user's note and pending map moves, and for the player's own sector also on experience and
 * skin changes. Each refresh derives owner type, teleport state, skin, alliance, VIP, notes icon
 * and a fire flag from the note, mostly through GlobalMapSectorsHelper. The fire flag depends on a
 * periodic refresh: OnRefresh switches it on, and RefreshOnNormalized switches it off once the
 * last robbery is more than 60 minutes old.
 */
namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
	using System;
	using Assets.Model.Base;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Alliances.Data;
	using Assets.Model.Base.Gameplay.Map;
	using Assets.Model.Base.Gameplay.Misc;
	using Assets.Model.Base.Gameplay.Users.Notes;
	using Assets.Model.Base.Gameplay.Vip;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Common.Misc;
	using Assets.ViewModel.Base.Popups;

	public class GlobalMapSectorContext : GlobalMapItemContext<UserNote>
	{
		/// <summary>
		/// Minutes after the last sector robbery during which the fire effect stays on.
		/// </summary>
		private const int FireMinutes = 60;

		public readonly UserNoteContext User = new UserNoteContext();

		public readonly StringProperty SectorName = new StringProperty();
		
		public readonly BoolProperty IsInAlliance = new BoolProperty();
		
		public readonly BoolProperty ShowNotesIcon = new BoolProperty();

		public readonly BoolProperty ShowNoviceDome  = new BoolProperty();

		public readonly IntProperty SectorSkinId = new IntProperty(-1);

		public readonly IntProperty NotesTypeId = new IntProperty();
		public readonly IntProperty SectorOwnerTypeId = new IntProperty();
		public readonly IntProperty SectorTeleportationStateId = new IntProperty();

		public readonly BoolProperty FireEnabled = new BoolProperty();

		public readonly BoolProperty HasVIP = new BoolProperty();

		public readonly IntProperty VIPLevel = new IntProperty();

		private bool IsMe
		{
			get
			{
				return Note != null && (Note.Id == Assets.Model.Base.AppModel.UserId);
			}
		}

		/// <summary>
		/// A difference in level, skin, position, robbery date, alliance, alliance rank or sector
		/// name makes the notes count as not equal.
		/// </summary>
		protected override bool CheckEquals(UserNote value)
		{
			return base.CheckEquals(value)
			       && Note.Level == value.Level
			       && Note.SectorSkinId == value.SectorSkinId
			       && Note.MapPos.Equals(value.MapPos)
			       && Note.LastSectorRobberyDate == value.LastSectorRobberyDate
				   && Note.AllianceId == value.AllianceId
				   && Note.AllianceRankId == value.AllianceRankId
			       && Note.SectorName == value.SectorName;
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.KnownUsers.OnFavoriteUsersChanged);
			Subscriber.Enable<long>(Assets.Model.Base.AppModel.UserNotes.NoteChanged,
			                        id => NoteId == id);
			Subscriber.Enable(user.Map.OnChangingToMapPos);
			
			// Experience and skin changes only matter for the player's own tile, because
			// GetMySectorSkin reads them instead of the note.
			if (!IsMe)
				return;
		
			Subscriber.Enable(user.Experience.OnChanged);
			Subscriber.Enable(user.Sector.OnSkinChanged);
		}

		protected override void OnRefresh(UserReadContext user)
		{
			var sectorOwnerType = GlobalMapSectorsHelper.GetSectorOwnerType(Note);

			// SectorOwnerTypeId keeps its previous value when no owner type is found.
			if (sectorOwnerType != null)
				SectorOwnerTypeId.Set((int)sectorOwnerType);

			SectorTeleportationStateId.Set((int)GlobalMapSectorsHelper.GetSectorTeleportationStateId(user, Note));

			User.Set(Note);
			SectorName.Set(TeleportHelper.GetSectorName(Note));
			// Only map states ordered at or below ActiveMoving show the alliance marker.
			IsInAlliance.Set(Note.AllianceId != null && Note.MapStateId <= MapStateId.ActiveMoving);
			Position.Set(new MapPosStruct(Note.MapPos));

			SectorSkinId.Set(GlobalMapSectorsHelper.GetSectorFullSkinId(user, Note));
				
			// This must run after User.Set above, because the favourite lookup reads User.UserId.
			RefreshNoticeButton(user, sectorOwnerType);

			// VIP is hidden on landing zones. For the player's own sector the level comes from the
			// live VIP state; for other sectors it comes from the note.
			HasVIP.Set((sectorOwnerType != GlobalMapSectorsHelper.SectorOwnerType.LandingZone
			            || sectorOwnerType == null)
					   && VipWrapper.VipFeatureEnabled(user) 
					   && (IsMe ? user.Vip.ActiveState != null : Note.ActiveVipLevel != null));

			if (HasVIP)
			{
				VIPLevel.Set(IsMe ? user.Vip.VipLevel : Note.ActiveVipLevel.Value);
			}

			if (Note.LastSectorRobberyDate != null
			    && (Note.MapStateId == MapStateId.Active ||  Note.MapStateId == MapStateId.ActiveMoving))
			{
				var timeSpan = Note.LastSectorRobberyDate != null
					? AppModel.ServerTime.UtcNow - Note.LastSectorRobberyDate.Value
					: (TimeSpan?) null;

				// Example: a robbery 45 minutes ago gives 45 ≤ 60, so fire turns on and periodic
				// refreshes start. RefreshOnNormalized turns fire off once the age passes 60
				// minutes.
				if (timeSpan.Value.TotalMinutes <= FireMinutes)
				{
					FireEnabled.Set(true);
					Subscriber.EnableOnNormalized();
				}
				else
				{
					FireEnabled.Set(false);
				}
			}
			else
				FireEnabled.Set(false);
		}

		private void RefreshNoticeButton(UserReadContext user, GlobalMapSectorsHelper.SectorOwnerType? sectorOwnerType)
		{
			var favoriteUser = user.KnownUsers.GetFavoriteUser(this.User.UserId);

			// The novice dome also requires a map state at or below ActiveMoving.
			ShowNoviceDome.Set(Assets.Model.Base.AppModel.UserNotes.IsUserUnderNoviceProtection(Note)
				&& Note.MapStateId <= MapStateId.ActiveMoving);

			// Favourite-note icons are not shown on landing zones.
			if (favoriteUser != null && (sectorOwnerType != GlobalMapSectorsHelper.SectorOwnerType.LandingZone || sectorOwnerType == null))
			{
				SetNoteButton(favoriteUser.TypeId);
			}
			else
				ShowNotesIcon.Set(false);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			var timeSpan = Note.LastSectorRobberyDate != null
				? AppModel.ServerTime.UtcNow - Note.LastSectorRobberyDate.Value
				: (TimeSpan?) null;
			
			// With no robbery date, or after 60 minutes, the periodic refresh stops itself.
			if (timeSpan == null || timeSpan.Value.TotalMinutes > FireMinutes)
			{
				FireEnabled.Set(false);
				Subscriber.DisableOnNormalized();
			}

			base.RefreshOnNormalized(user);
		}

		public override void OpenMenu()
		{
			// Nothing opens for the player's own sector or for a note with user id 0.
			if (IsMe || User.UserId == 0L)
				return;

			// Inactive sectors open the teleport popup instead of the sector menu.
			if (Note != null && (Note.MapStateId == MapStateId.InactiveFree || Note.MapStateId == MapStateId.InactiveLocked))
			{
				var state = new GlobalMapTeleportPopupContext.State {Note = Note};
				AppViewModel.Popups.Open(PopupType.GlobalMapTeleportPopup, state);
				return;
			}

			AppViewModel.Popups.Open(PopupType.GlobalMapSectorMenuPopup, Note);
		}

		protected void SetNoteButton(FavoriteUserTypeId typeId)
		{
			var iconTypeId = AvatarHelper.GetFavoriteUserIconTypeId(typeId);

			// An icon type of -1 hides the icon and leaves NotesTypeId at its previous value.
			ShowNotesIcon.Set(iconTypeId != -1);

			if (iconTypeId != -1)
				NotesTypeId.Set(iconTypeId);
		}

		protected void RemoveNote()
		{
			ShowNotesIcon.Set(false);
		}

		public void OnOpenNotes()
		{
			// The callbacks update the icon as soon as the popup saves or removes a note, without
			// waiting for a refresh.
			var state = new ContactsNoteContext.State
			{
				OnNoteSaved = value => { SetNoteButton(value);},
				OnNoteRemoved = () => { RemoveNote();},
				UserId = User.UserId,
			};
			AppViewModel.Popups.Open(PopupType.ContactsNotePopup, state);
		}
	}
}

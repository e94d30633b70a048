/*
 * Fills a note card's display properties (name, X and Y, avatar and kind) from a user note, a
 * location note or a raid location, or from fixed Morgana, sample or placeholder values. NoteType
 * holds the Type index of the last source, or -1 after Reset, and a null source falls back to
 * Reset. The stored map position and note id let OnLocationClick open the map on the note and then
 * close the current form.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.ViewModel.Base.Controls
{
	public class NoteContext : SimpleContext, IFakeableContext, ISettableContext<UserNote>, ISettableContext<LocationNote>, ISettableContext<RaidLocation>
	{
		private enum Type
		{
			UserNote,
			LocationNote,
			RaidLocationNote
		}

		public readonly StringProperty Name = new StringProperty();

		public readonly StringProperty MapPosX = new StringProperty();

		public readonly StringProperty MapPosY = new StringProperty();

		public readonly IntProperty NoteType = new IntProperty();

		public readonly AvatarExtendedContext AvatarContext = new AvatarExtendedContext();

		/// <summary>
		/// Id that OnLocationClick uses to look up the user note again; the user-note and
		/// location-note setters assign it.
		/// </summary>
		private long _noteId;

		/// <summary>
		/// Position the map opens on; OnLocationClick does nothing while it is null.
		/// </summary>
		private MapPos _noteMapPos;

		public NoteContext()
		{
		}

		public void Set(UserNote note)
		{
			if (note != null)
			{
				this.NoteType.Set((int)Type.UserNote);
				this.Name.Set(note.SectorName);
				this._noteMapPos = note.MapPos;
				this._noteId = note.Id;
				// Coordinates are shown only for map state Active or ActiveMoving. Any other state
				// shows "?" even if MapPos is set.
				bool isActive = note.MapStateId == MapStateId.Active || note.MapStateId == MapStateId.ActiveMoving;
				this.MapPosX.Set((note.MapPos != null && isActive) ? note.MapPos.X.ToString() : "?");
				this.MapPosY.Set((note.MapPos != null && isActive) ? note.MapPos.Y.ToString() : "?");
				this.AvatarContext.Set(note);
			}
			else
			{
				this.Reset();
			}
		}

		public void Set(LocationNote note)
		{
			if (note != null)
			{
				this.NoteType.Set((int)Type.LocationNote);
				this.Name.Set(note.Name);
				this._noteMapPos = note.MapPos;
				this._noteId = note.Id;
				// Location note coordinates are shown whenever MapPos is set, with no map state
				// check.
				this.MapPosX.Set((note.MapPos == null) ? "?" : note.MapPos.X.ToString());
				this.MapPosY.Set((note.MapPos == null) ? "?" : note.MapPos.Y.ToString());
				this.AvatarContext.Set(note);
			}
			else
			{
				this.Reset();
			}
		}

		public void Set(RaidLocation note)
		{
			if (note != null)
			{
				this.NoteType.Set((int)Type.RaidLocationNote);
				// The name comes from the raid location's type, not from the location itself.
				this.Name.Set(note.Type.Name);
				this._noteMapPos = note.MapPos;
				this.MapPosX.Set((note.MapPos == null) ? "?" : note.MapPos.X.ToString());
				this.MapPosY.Set((note.MapPos == null) ? "?" : note.MapPos.Y.ToString());
				this.AvatarContext.Set(note);
			}
			else
			{
				this.Reset();
			}
		}

		/// <summary>
		/// Shows a localized name and "??" coordinates, unlike the single "?" used for a missing
		/// position.
		/// </summary>
		public void SetMorgana()
		{
			this.NoteType.Set((int)Type.UserNote);
			this.Name.Set(Localizer.Instance.Localize("common-morgana"));
			this.MapPosX.Set("??");
			this.MapPosY.Set("??");
			this.AvatarContext.SetMorgana();
		}

		/// <summary>
		/// Fixed sample name and coordinates with the Morgana avatar.
		/// </summary>
		public void SetFake()
		{
			this.NoteType.Set((int)Type.UserNote);
			this.Name.Set("Логово пожирателей мозга");
			this.MapPosX.Set("123");
			this.MapPosY.Set("321");
			this.AvatarContext.SetMorgana();
		}

		public void OnLocationClick()
		{
			if (this._noteMapPos != null)
			{
				// Location and raid notes open the map at the stored position in the Normal state.
				if (this.NoteType != (int)Type.UserNote)
				{
					AppViewModel.MainScene.OpenMap(this._noteMapPos, GlobalMapContext.GlobalMapStates.Normal);
				}
				else
				{
					// User notes are looked up again by id so the map can open on the current
					// note; if the lookup yields null, the stored position is used.
					UserNote userNote = AppModel.UserNotes[this._noteId];
					if (userNote != null)
					{
						AppViewModel.MainScene.OpenMap(userNote);
					}
					else
					{
						AppViewModel.MainScene.OpenMap(this._noteMapPos, GlobalMapContext.GlobalMapStates.Normal);
					}
				}
				AppViewModel.Forms.Close();
			}
		}

		private void Reset()
		{
			// -1 matches no Type value.
			this.NoteType.Set(-1);
			this.Name.Set("???");
			this.MapPosX.Set("?");
			this.MapPosY.Set("?");
			this.AvatarContext.SetMorgana();
		}
	}
}

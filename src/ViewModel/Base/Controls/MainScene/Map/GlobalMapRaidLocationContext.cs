/*
 * Keeps the map marker for one raid location in sync with its note, refreshing when the raids
 * model reports a change to this location. OnRefresh always copies position and closed state, then
 * rebuilds the view data only when none exists yet or the note changed. Closed locations and
 * unknown types fall back to the shared empty view. Opening the menu hides the pointer first.
 */
namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Raids.Data;
	using Assets.Model.Base.Gameplay.Static;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Common.Misc;
	using Assets.ViewModel.Base.Forms.Radar;
	using UnityEngine;

	public class GlobalMapRaidLocationContext : GlobalMapItemContext<RaidLocation>
	{
		public readonly Property<RaidLocationView> View = new Property<RaidLocationView>();
		public readonly BoolProperty IsDestroyed = new BoolProperty();
		public readonly BoolProperty ShowPointer = new BoolProperty();

		public readonly IntProperty LocationTypeIndex = new IntProperty();
		public readonly IntProperty LocationImageIndex = new IntProperty();

		protected override void Subscribe(UserReadContext user)
		{
			// A NoteId of -1 means no location is bound, so no change events are wired.
			if (NoteId == -1L)
				return;

			Subscriber.Enable<RaidLocation>(user.Raids.LocationChanged, rl => rl.Id == NoteId);
		}

		protected override void OnRefresh(UserReadContext user)
		{
			Position.Set(new MapPosStruct(Note.MapPos));
			IsDestroyed.Set(Note.Closed);

			if (IsDestroyed)
			{
				View.Set(RaidLocationView.Empty);
				LocationImageIndex.Set(0);
				return;
			}

			// Skips the static-data lookup and view rebuild when a view already exists and the
			// note is unchanged; position and closed state above were still refreshed.
			if (View.Value != null && !NoteChanged)
				return;

			var locationType = StaticData.GetRaidLocationType(Note.TypeId);
			if (locationType == null)
			{
				// Type and image indexes keep their previous values on this path.
				View.Set(RaidLocationView.Empty);
				return;
			}

			// 0 for attacking locations, 1 for every other kind.
			LocationTypeIndex.Set((locationType.KindId == RaidLocationKindId.Attacking) ? 0 : 1);
			LocationImageIndex.Set(Note.TypeId.GetSpriteId());

			View.Set(new RaidLocationView
			{
				Level = Note.Level,
				Type = Note.TypeId,
				Name = locationType.Name,
				IsAttacking = locationType.KindId == RaidLocationKindId.Attacking,
				IsStoryMission = Note.StoryInfo != null
			});
		}

		public override void OpenMenu()
		{
			if (Note.Closed)
				return;

			TogglePointer(false);
			AppViewModel.Popups.Open(PopupType.GlobalMapRaidLocationMenuPopup, Note);
		}

		public void TogglePointer(bool enabled)
		{
			ShowPointer.Set(enabled);
		}

		public class RaidLocationView
		{
			public static readonly RaidLocationView Empty = new RaidLocationView
			{
				Name = "<EMPTY>"
			};

			public RaidLocationTypeId Type;
			public int Level;
			public string Name;
			public bool IsAttacking;
			public bool IsStoryMission;
		}
	}
}

/*
 * Maps one tower location to its map marker: a level-based image, the occupant alliance's emblem
 * and tag, and whether the tower icon or the alliance logo shows. Visibility depends on the global
 * map mode and on whether an alliance occupies the tower. The map mode is watched through an
 * OnChange handler added in OnEnabled and removed in OnDisabled. Refreshes follow changes to this
 * location's note.
 */
namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Alliances.Data;
	using Assets.Model.Base.Gameplay.Alliances.Notes;
	using Assets.Model.Base.Gameplay.Locations.Notes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Forms.Embassy.Emblem;

	public class GlobalMapTowerLocationContext : GlobalMapItemContext<LocationNote>
	{
		public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();

		public readonly IntProperty GlobalMapImageProperty = new IntProperty();

		public readonly IntProperty AllianceEmblemScaleIndex = new IntProperty();

		public readonly StringProperty AvatarAbr = new StringProperty();

		public readonly BoolProperty IsTowersMode = new BoolProperty();

		public readonly BoolProperty HasPlayerOwner = new BoolProperty();

		public readonly BoolProperty ShowTowerIcon = new BoolProperty();

		public readonly BoolProperty ShowAllianceLogo = new BoolProperty();

		protected override bool CheckEquals(LocationNote value)
		{
			return base.CheckEquals(value)
			       && Note.OccupantAllianceId == value.OccupantAllianceId
			       && Note.Name == value.Name
			       && Note.TowerInfo?.Level == value.TowerInfo?.Level;
		}

		protected override void OnEnabled()
		{
			AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange += GlobalMapStateOnChange;
		}
		
		protected override void OnDisabled()
		{
			// Both markers are hidden whenever the context is disabled. The mode handler is
			// removed only while the main scene is initialized.
			ShowTowerIcon.Set(false);
			ShowAllianceLogo.Set(false);

			if (AppViewModel.MainScene.IsInitialized)
			{
				AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange -= GlobalMapStateOnChange;
			}
		}

		private void GlobalMapStateOnChange()
		{
			IsTowersMode.Set(AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Value ==
			                 GlobalMapContext.GlobalMapStates.Towers);
			// In towers mode, the icon shows for unoccupied towers and the logo shows for occupied
			// ones.
			ShowTowerIcon.Set(IsTowersMode.Value && !HasPlayerOwner.Value);
			ShowAllianceLogo.Set(IsTowersMode.Value && HasPlayerOwner.Value);
		}

		protected override void Subscribe(UserReadContext user)
		{
			if (Note == null)
				return;
			
			Subscriber.Enable<long>(
				Assets.Model.Base.AppModel.LocationNotes.NoteChanged,
				id => NoteId == id);
		}

		protected override void OnRefresh(UserReadContext user)
		{
			var towerInfo = Note.TowerInfo;
			// Without tower info nothing is updated, so earlier values stay.
			if (towerInfo == null)
				return;

			// This runs before HasPlayerOwner is updated, so visibility is recomputed again below
			// with the new owner state.
			GlobalMapStateOnChange();

			Position.Set(Note.MapPos);
			// Example: level 1 maps to image index 0 and level 3 to index 2; the emblem scale
			// index uses the same value.
			GlobalMapImageProperty.Set(towerInfo.Level - 1);

			AllianceNote occupantAlliance = null;
			AllianceEmblemData resultEmblemData;

			if (Note.OccupantAllianceId != null)
			{
				occupantAlliance = Assets.Model.Base.AppModel.AllianceNotes[Note.OccupantAllianceId.Value];
				HasPlayerOwner.Set(true);
			}
			else
			{
				HasPlayerOwner.Set(false);
			}

			ShowTowerIcon.Set(IsTowersMode.Value && !HasPlayerOwner.Value);
			ShowAllianceLogo.Set(IsTowersMode.Value && HasPlayerOwner.Value);
			
			// An unknown occupant, or one without a name, clears the emblem and hides the logo
			// even in towers mode. HasPlayerOwner stays true in that case, so the tower icon stays
			// hidden too.
			if(occupantAlliance == null || occupantAlliance.Name == null)
			{
				AllianceEmblem.Clear();
				AllianceEmblemScaleIndex.Set(0);
				AvatarAbr.Set(string.Empty);

				ShowAllianceLogo.Set(false);
			
				return;
			}

			resultEmblemData = new AllianceEmblemData().Set(occupantAlliance.Logo, occupantAlliance.Id);
			AllianceEmblem.Set(resultEmblemData, occupantAlliance.Name);

			AllianceEmblemScaleIndex.Set((towerInfo.Level-1));
			// The short name is wrapped in brackets, e.g. "[ABC]".
			AvatarAbr.Set("[" + occupantAlliance.ShortName + "]");
		}
		
		public override void OpenMenu()
		{
			AppViewModel.Popups.Open(PopupType.GlobalMapTowerMenuPopup, Note);
		}

		public class TowerLocationView
		{
			public long TowerId;
			public string Name;
			public string MapPos;
		}
	}
}

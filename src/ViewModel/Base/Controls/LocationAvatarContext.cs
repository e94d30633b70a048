/*
 * Backs a location avatar that shows either a raid location or a mine location note. Each Set
 * overload fills the bound properties and keeps only its own source, clearing the other one. That
 * stored source then decides which dialog OnAvatarClick shows. A mine note with a map position, or
 * an open raid location, offers a confirm dialog that jumps to its map position. Anything else
 * gets a closed-location notice.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.Radar;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls
{
	public class LocationAvatarContext : SimpleContext
	{
		#region  AvatarClickHandling

		/// <summary>
		/// Exactly one of these two is non-null after a successful Set call, and OnAvatarClick
		/// checks the note first.
		/// </summary>
		private RaidLocation _raidLocation;
		private LocationNote _locationNote;

		public readonly IntProperty       Level = new IntProperty();
		public readonly IntProperty       AvatarIndex = new IntProperty();
		public readonly StringProperty    TextureName = new StringProperty();
		public readonly BoolProperty      IsAttacking = new BoolProperty();
		public readonly StringProperty    LevelMineTypeIndex = new StringProperty();

		public void Set(RaidLocation raidLocation)
		{
			// A null location leaves both the stored source and every property unchanged.
			if (raidLocation == null)
				return;

			_locationNote = null;
			_raidLocation = raidLocation;
			Level.Set(raidLocation.Level);
			// IsAttacking is set before the texture name because the sprite lookup reads
			// IsAttacking.Value.
			IsAttacking.Set(raidLocation.KindId == RaidLocationKindId.Attacking);
			TextureName.Set(RaidLocationTypeIdExtension.GetRaidLocationSpriteName(raidLocation.TypeId, raidLocation.Closed, raidLocation.StoryInfo != null, IsAttacking.Value));
			AvatarIndex.Set(RaidLocationTypeIdExtension.GetSpriteId(raidLocation.TypeId));
		}

		public void Set(LocationNote locationNote)
		{
			// Without MineInfo the call is ignored and the previous source is kept.
			if (locationNote == null || locationNote.MineInfo == null)
				return;

			_locationNote = locationNote;
			_raidLocation = null;
			var mineType = StaticData.Current.MineData.GetMineType(locationNote.MineInfo.TypeId);
			// The source has already been switched here, so a mine type without a resource type
			// leaves the properties showing the previous values.
			if (mineType.ResourceType == null)
				return;

			LevelMineTypeIndex.Set(LocationsHelper.GetMineLevelTypeIndex((int)mineType.Kind, mineType.Level));
			AvatarIndex.Set((int)mineType.Kind);
			IsAttacking.Set(false);
		}

		public void OnAvatarClick()
		{
			if (_locationNote != null && _locationNote.MapPos != null)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-mineLocationAvatarPrefab-goToMapAlert"), DialogResult.Yes | DialogResult.No, true,
					result =>
					{
						// Any answer but Yes closes the dialog and does nothing else.
						if (result != DialogResult.Yes)
							return;

						// The map opens before the forms are closed, so the jump replaces whatever
						// form hosted this avatar.
						AppViewModel.MainScene.OpenMap(_locationNote.MapPos, GlobalMapContext.GlobalMapStates.Normal);
						AppViewModel.Forms.Close();
					});
			}
			else if (_raidLocation != null && !_raidLocation.Closed)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-raidLocationAvatarPrefab-goToMapAlert"), DialogResult.Yes | DialogResult.No, true,
					result =>
					{
						if (result != DialogResult.Yes)
							return;

						AppViewModel.MainScene.OpenMap(_raidLocation.MapPos, GlobalMapContext.GlobalMapStates.Normal);
						AppViewModel.Forms.Close();
					});
			}
			else
			{
				// This branch also catches the case where no Set call has succeeded yet.
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-reportItem-raidLocationIsClosedAlert"), DialogResult.Ok, true);
			}
		}

		#endregion
	}
}

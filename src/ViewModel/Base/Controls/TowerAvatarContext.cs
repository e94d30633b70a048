/*
 * Shows a tower's level and avatar from either a location note or a full location, and offers to
 * jump to the tower on the map. Both Set overloads ignore input that is not a tower, so earlier
 * values stay in place. A click asks for confirmation, opens the map at whichever stored source
 * has a position, and then closes the forms.
 */
namespace Assets.ViewModel.Base.Controls
{
    using Assets.Model.Base.Common;
    using Assets.Model.Base.Common.Localization;
    using Assets.Model.Base.Gameplay.Locations;
    using Assets.Model.Base.Gameplay.Locations.Notes;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Controls.MainScene.Map;
    using Assets.ViewModel.Base.Popups;

    using JetBrains.Annotations;
    public class TowerAvatarContext : SimpleContext
    {
        #region Fields and Properties

        public readonly IntProperty Level = new IntProperty();

        public readonly IntProperty AvatarIndex = new IntProperty();
        private LocationNote _locationNote;

        private Location _location;


        #endregion

        public void Set(LocationNote locationNote)
        {
            if (locationNote == null || !locationNote.IsTower)
            {
                return;
            }

            this._locationNote = locationNote;
            // The avatar index is zero-based, so a level 3 tower uses avatar 2.
            this.AvatarIndex.Set(locationNote.TowerInfo.Level - 1);
            this.Level.Set(locationNote.TowerInfo.Level);
        }

        public void Set([CanBeNull] Location location)
        {
            if (location == null || location.GameData.TowerData == null)
            {
                return;
            }

            this._location = location;

            this.AvatarIndex.Set(location.GameData.TowerData.Level - 1);
            this.Level.Set(location.GameData.TowerData.Level);
        }

        public void OnAvatarClick()
        {
            // Because && binds tighter than ||, this reads as: the note has a position, or the
            // location has one.
            if (_locationNote != null &&
                _locationNote.MapPos != null || _location != null && _location.GameData.MapPos != null)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("controls-towerAvatarPrefab-goToMapAlert"),
                    DialogResult.Yes | DialogResult.No,
                    callback: result =>
                    {
                        if (result != DialogResult.Yes)
                        {
                            return;
                        }

                        // The note's position is preferred; the location's position is used only
                        // when the note or its position is missing, and the click check required
                        // one of them to be set.
                        AppViewModel.MainScene.OpenMap(
                            this._locationNote == null || this._locationNote.MapPos == null
                            ? this._location.GameData.MapPos
                            : this._locationNote.MapPos,
                            GlobalMapContext.GlobalMapStates.Normal);
                        AppViewModel.Forms.Close();
                    });
            }
        }
    }
}

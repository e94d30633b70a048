/*
 * Extends the units controller with references to the tower, mine and raid location controllers.
 * Their ActivatedView events are raised again as a single UpdatedLocation event carrying the view
 * and its NoteId, which unit views use to find their target. GetLocationOffset gives, for each
 * target type, the offset a unit heads for within its target's cell.
 */
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.NGUI.Controls.MainScene.Map;
using Assets.Views.NGUI.Controls.MainScene.Map.Controls;
using Assets.Views.NGUI.Controls.MainScene.Map.Raids;
using Assets.Views.NGUI.Controls.MainScene.Map.Mines;
using Assets.Views.NGUI.Controls.MainScene.Map.Towers;
using Assets.Views.Base.Controls.MainScene.Map.Units;
using UnityEngine;
using System;

namespace Assets.Views.Nords.Controls.MainScene.Map.Units
{
    public class NordsGlobalMapUnitsController : GlobalMapUnitsController
    {
        public GlobalMapRaidLocationsController RaidLocationsController;
        public GlobalMapLocationsController MineLocationsController;
        public GlobalMapTowerLocationsController TowerLocationsController;
        
        /// <summary>
        /// Raised with the view and its context NoteId whenever any of the three location
        /// controllers activates a view.
        /// </summary>
        public event Action<GlobalMapItemView, long> UpdatedLocation;

        public override void Bind(ObservableSetBase<GlobalMapUnitContext> collection)
        {
            base.Bind(collection);
            // These three subscriptions are removed as a set in Unbind.
            TowerLocationsController.ActivatedView += OnActivatedViewTowerLocation;
            MineLocationsController.ActivatedView += OnActivatedViewLocation;
            RaidLocationsController.ActivatedView += OnActivatedViewRaidLocation;
        }

        public override void Unbind()
        {
            base.Unbind();
            TowerLocationsController.ActivatedView -= OnActivatedViewTowerLocation;
            MineLocationsController.ActivatedView -= OnActivatedViewLocation;
            RaidLocationsController.ActivatedView -= OnActivatedViewRaidLocation;
        }
        
        public Vector2? GetLocationOffset(MapPosStruct pos, GlobalMapUnitContext.MapTargetType type, long id)
        {
            GlobalMapItemView item;
            switch (type)
            {
                case GlobalMapUnitContext.MapTargetType.Tower:
                    // Towers use a fixed offset of half a cell on the y axis; for example, a cell
                    // size of 100 gives (0, 50).
                    return new Vector2(0, GlobalMapUtils.CellSize * 0.5f);
            case GlobalMapUnitContext.MapTargetType.Location:
                    // Mines and raids are found by a NoteId equal to the id passed in, which unit
                    // views negate for location targets.
                    item = MineLocationsController.FindView(i => i.NoteId == id);
                    break;
                case GlobalMapUnitContext.MapTargetType.RaidLocation:
                    item = RaidLocationsController.FindView(i => i.NoteId == id);
                    break;
                case GlobalMapUnitContext.MapTargetType.OtherUser:
                case GlobalMapUnitContext.MapTargetType.You:
                    // Player sectors take their offset from the sector position.
                    return GlobalMapUtils.GetSectorOffset(pos);
                default:
                    // Any target type other than the five handled here throws.
                    throw new ArgumentOutOfRangeException();
            }
            // Returns null when no view or holder is found; unit views treat this as a zero
            // offset.
            if (!item || !item.Holder)
            {
                return null;
            }
            // The holder's local x and y become the offset, and z is dropped.
            var result = item.Holder.transform.localPosition;
            return new Vector2(result.x, result.y);
        }

        private void OnActivatedViewLocation(GlobalMapLocationView view)
        {
            if (UpdatedLocation != null)
            {
                UpdatedLocation(view, view.Context.NoteId);
            }
        }

        private void OnActivatedViewRaidLocation(GlobalMapRaidLocationView view)
        {
            if (UpdatedLocation != null)
            {
                UpdatedLocation(view, view.Context.NoteId);
            }
        }

        private void OnActivatedViewTowerLocation(GlobalMapTowerLocationView view)
        {
            if (UpdatedLocation != null)
            {
                UpdatedLocation(view, view.Context.NoteId);
            }
        }
    }
}

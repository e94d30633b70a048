/*
 * Shows one tower location on the global map. Binding listens to both the global map mode and the
 * tower's position. Either change places the view on a grid whose cell size depends on the mode,
 * renames the object after its NoteId, and points all three drag handlers at the current scroll
 * view. Clicking opens the tower menu and scrolls the map to the tower's position.
 */
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Common.Buttons;
using Assets.Views.Base.Common.Misc;
using UnityEngine;
using Assets.ViewModel.Base;

namespace Assets.Views.Base.Controls.MainScene.Map.Towers
{
    public class GlobalMapTowerLocationView : Controls.GlobalMapItemView<GlobalMapTowerLocationContext>
    {
        public SpriteRenderer Image;
        public DragHandler TowersImageClickHandler;
        public DragHandler TowersClanImageClickHandler;

        public override SpriteRenderer ImageRenderer
        {
            get { return Image; }
        }

        public override Vector2 ImageSize
        {
            // Uses the default sector size when no image or sprite is assigned.
            get { return Image && Image.sprite ? Image.sprite.rect.size : GlobalMapUtils.DefaultSectorSizeVec2; }
        }

        private bool IsTowersMode
        {
            // Towers mode places the view with MapTowerCellSize; every other mode uses CellSize.
            get { return AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Value == GlobalMapContext.GlobalMapStates.Towers; }
        }

        protected override void Start()
        {
            base.Start();

            // InitClickHandler is applied to both tower-specific drag handlers as well.
            InitClickHandler(TowersImageClickHandler);
            InitClickHandler(TowersClanImageClickHandler);
        }

        protected override void Bind()
        {
            AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange += GlobalMapStateOnChange;
            Context.Position.OnChange += GlobalMapStateOnChange;

            // Called once on bind so the view is placed and named without waiting for a change.
            GlobalMapStateOnChange();
        }

        protected override void Unbind()
        {
            // The main scene's map context is touched only while the main scene is initialised.
            if (AppViewModel.MainScene.IsInitialized)
            {
                AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange -= GlobalMapStateOnChange;
            }
            Context.Position.OnChange -= GlobalMapStateOnChange;
        }

        public void UpdateName()
        {
            if (Context != null)
            {
                gameObject.name = "Tower#" + Context.NoteId;
            }
        }

        private void GlobalMapStateOnChange()
        {
            if (Context != null)
            {
                UpdatePosition(Context.Position.Value,
                    IsTowersMode ? GlobalMapUtils.MapTowerCellSize : GlobalMapUtils.CellSize);

                UpdateName();
            }

            if (Controller != null)
            {
                // Keeps all three drag handlers dragging the scroll view currently in use.
                ImageClickHandler.DragCamera = Controller.CurrentScrollView.View;
                TowersImageClickHandler.DragCamera = Controller.CurrentScrollView.View;
                TowersClanImageClickHandler.DragCamera = Controller.CurrentScrollView.View;
            }
        }

        protected override void UpdatePosition(MapPosStruct pos, int cellSize)
        {
            // Adds half a cell on both axes so the view sits at the centre of its cell, for
            // example (50, 50) for a cell size of 100.
            Main.localPosition = SingletonBehavior<GlobalMapUtils>.Instance.ConvertToRealPosition(pos, cellSize,
                new Vector2(cellSize * 0.5f, cellSize * 0.5f));
        }

        protected override void ImageClickHandlerOnClickEvent()
        {
            base.ImageClickHandlerOnClickEvent();
            if (Context == null)
            {
                return;
            }

            Context.OpenMenu();
            // Scrolls with a zero offset, unlike the sector view, which passes its Holder
            // position.
            Controller.MoveScrollViewToPos(Context.Position.Value, Vector3.zero);
        }
    }
}

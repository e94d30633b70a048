/*
 * Places a tower location on the global map and handles its clicks. Bind subscribes one handler to
 * both the global map mode and the position. That handler repositions the tower with the tower
 * cell size in Towers mode or the normal cell size otherwise. It also renames the object and
 * points all three click handlers' drag cameras at the current scroll view. Start initializes the
 * two tower-specific click handlers after the base setup. A click opens the tower's menu and
 * scrolls the map to its position with a zero holder offset.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Controls.MainScene.Map.Controls;
using Assets.Views.NGUI.Extensions.Buttons;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Towers
{
  public class GlobalMapTowerLocationView : GlobalMapItemView<GlobalMapTowerLocationContext>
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
      get
      {
        return Image && Image.sprite
                 ? Image.sprite.rect.size
                 : GlobalMapUtils.DefaultSectorSizeVec2;
      }
    }

    private bool IsTowersMode
    {
      get { return AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Value == GlobalMapContext.GlobalMapStates.Towers; }
    }

    protected override void Start()
    {
      base.Start();
      InitClickHandler(TowersImageClickHandler);
      InitClickHandler(TowersClanImageClickHandler);
    }

    protected override void Bind()
    {
      AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange += GlobalMapStateOnChange;
      Context.Position.OnChange += GlobalMapStateOnChange;
      // The handler is called once at bind time, so the tower is placed and named before any
      // change arrives.
      GlobalMapStateOnChange();
    }

    protected override void Unbind()
    {
      // The mode is detached only while MainScene is initialized; the position handler is always
      // removed.
      if (AppViewModel.MainScene.IsInitialized)
        AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange -= GlobalMapStateOnChange;
      Context.Position.OnChange -= GlobalMapStateOnChange;
    }

    public void UpdateName()
    {
      if (Context != null)
        gameObject.name = "Tower#" + Context.NoteId;
    }

    private void GlobalMapStateOnChange()
    {
      if (Context != null)
      {
        UpdatePosition(Context.Position, IsTowersMode ? GlobalMapUtils.MapTowerCellSize : GlobalMapUtils.CellSize);
        UpdateName();
      }
      if (Controller != null)
      {
        // The scroll view is read again on every change, so all three handlers keep dragging the
        // scroll view that is current at that moment.
        ImageClickHandler.DragCamera = Controller.CurrentScrollView.View;
        TowersImageClickHandler.DragCamera = Controller.CurrentScrollView.View;
        TowersClanImageClickHandler.DragCamera = Controller.CurrentScrollView.View;
      }
    }

    protected override void UpdatePosition(MapPosStruct pos, int cellSize)
    {
      // Half a cell in each axis is passed as the offset; a cell size of 64 gives (32, 32).
      Main.localPosition = SingletonBehavior<GlobalMapUtils>.Instance.ConvertToRealPositionVirtual(
        pos, cellSize, new Vector2(cellSize*0.5f, cellSize*0.5f));
    }

    protected override void ImageClickHandlerOnClickEvent()
    {
      base.ImageClickHandlerOnClickEvent();
      if (Context == null) return;
      Context.OpenMenu();
      Controller.MoveScrollViewToPos(Context.Position, Vector3.zero);
    }
  }
}

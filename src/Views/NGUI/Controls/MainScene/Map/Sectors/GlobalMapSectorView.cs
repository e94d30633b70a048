/*
 * Shows one map sector whose sprite comes from a skin-loading binding. Position and skin-id
 * changes only set a dirty flag, and LateUpdate repositions once, so several changes in one frame
 * cost one update. Each new sprite receives the view's current alpha. A click opens the sector's
 * menu and scrolls the map to it.
 */
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Controls.MainScene.Map.Controls;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Sectors
{
  public class GlobalMapSectorView : GlobalMapItemView<GlobalMapSectorContext>
  {
    public Assets.Views.Base.Common.Managing.SectorSkinLoadingBinding SkinLoadingBinding;

    private bool _positionDirty;

    public override SpriteRenderer ImageRenderer
    {
      get { return SkinLoadingBinding.CurrentSkinSprite.Value; }
    }

    public override Vector2 ImageSize
    {
      get 
      { 
        // Until a skin sprite is loaded, the default sector size is reported.
        return SkinLoadingBinding.CurrentSkinSprite.Value
                 ? SkinLoadingBinding.CurrentSkinSprite.Value.sprite.rect.size
                 : GlobalMapUtils.DefaultSectorSizeVec2;
      }
    }

    protected override bool UpdateBindingsOnContextUpdate
    {
      get { return true; }
    }

    protected override void Bind()
    {
      Context.Position.OnChange += PositionOnChange;
      Context.SectorSkinId.OnChange += SkinOnChange;
      SkinLoadingBinding.CurrentSkinSprite.OnChange += SkinSpriteOnChange;
      // Marks the position dirty at bind time, so the first LateUpdate places the sector.
      SkinOnChange();
    }

    protected override void Unbind()
    {
      Context.Position.OnChange -= PositionOnChange;
      Context.SectorSkinId.OnChange -= SkinOnChange;
      SkinLoadingBinding.CurrentSkinSprite.OnChange -= SkinSpriteOnChange;
    }

    private void SkinSpriteOnChange()
    {
      if(ImageRenderer)
        ImageRenderer.SetAlpha(Alpha);
    }

    private void SkinOnChange()
    {
      // A skin change is handled like a position change and waits for LateUpdate.
      PositionOnChange();
    }

    private void PositionOnChange()
    {
      _positionDirty = true;
    }

    protected void LateUpdate()
    {
      if (_positionDirty && Context != null)
      {
        UpdatePosition(Context.Position.Value);
        // The flag is cleared only after a context was present, so a change made without a context
        // is applied once one is bound.
        _positionDirty = false;
      }
    }

    protected override void UpdatePositionBySizeOnChange()
    {
      if (Context == null)
        return;

      UpdatePosition(Context.Position.Value);
    }

    protected override void ApplyOffset(MapPosStruct pos)
    {
      // The offset always uses the default sector size for both dimensions, whatever the sprite's
      // real size.
      SetOffset(pos, GlobalMapUtils.DefaultSectorSize, GlobalMapUtils.DefaultSectorSize);
    }

    protected override void ImageClickHandlerOnClickEvent()
    {
      base.ImageClickHandlerOnClickEvent();

      if (Context == null) return;

      // The menu opens before the scroll starts, and the scroll is skipped when no controller or
      // holder is set.
      MoveCallback();

      if (Controller != null && Holder != null)
        Controller.MoveScrollViewToPos(Context.Position.Value, Holder.transform.localPosition);
    }

    private void MoveCallback()
    {
      if (Context != null)
        Context.OpenMenu();
    }
  }
}

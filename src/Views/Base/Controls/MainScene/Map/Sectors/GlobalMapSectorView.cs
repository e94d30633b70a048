/*
 * Shows one sector on the global map using the sprite loaded by SkinLoadingBinding. Changes to the
 * sector's position or skin id only mark the view dirty, and LateUpdate then moves it at most once
 * per frame. Clicking opens the sector menu and scrolls the map to the sector.
 */
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Common.Managing;
using UnityEngine;
using SectorSkinLoadingBinding = Assets.Views.Base.Common.Managing.SectorSkinLoadingBinding;

namespace Assets.Views.Base.Controls.MainScene.Map.Sectors
{
    public class GlobalMapSectorView : Controls.GlobalMapItemView<GlobalMapSectorContext>
    {
        public SectorSkinLoadingBinding SkinLoadingBinding;
        private bool _positionDirty;

        public override SpriteRenderer ImageRenderer
        {
            get { return SkinLoadingBinding.CurrentSkinSprite.Value; }
        }

        public override Vector2 ImageSize
        {
            get
            {
                // Falls back to the default sector size while no skin sprite is loaded, so sizing
                // still works before loading ends.
                return (bool) SkinLoadingBinding.CurrentSkinSprite.Value
                    ? SkinLoadingBinding.CurrentSkinSprite.Value.sprite.rect.size
                    : GlobalMapUtils.DefaultSectorSizeVec2;
            }
        }

        protected override bool UpdateBindingsOnContextUpdate
        {
            get { return true; }
        }

        /// <summary>
        /// Calls SkinOnChange once so that the first LateUpdate places the view, even if neither
        /// value changes afterwards.
        /// </summary>
        protected override void Bind()
        {
            Context.Position.OnChange += PositionOnChange;
            Context.SectorSkinId.OnChange += SkinOnChange;

            SkinLoadingBinding.CurrentSkinSprite.OnChange += SkinSpriteOnChange;

            SkinOnChange();
        }

        protected override void Unbind()
        {
            Context.Position.OnChange -= PositionOnChange;
            Context.SectorSkinId.OnChange -= SkinOnChange;

            SkinLoadingBinding.CurrentSkinSprite.OnChange -= SkinSpriteOnChange;
        }

        /// <summary>
        /// Applies the view's current Alpha to each newly loaded skin renderer, so the new skin
        /// matches the view's transparency.
        /// </summary>
        private void SkinSpriteOnChange()
        {
            if (ImageRenderer)
            {
                ImageRenderer.SetAlpha(Alpha);
            }
        }

        private void SkinOnChange()
        {
            PositionOnChange();
        }

        private void PositionOnChange()
        {
            _positionDirty = true;
        }

        /// <summary>
        /// Deferring to LateUpdate merges several change events within one frame into a single
        /// UpdatePosition call.
        /// </summary>
        private void LateUpdate()
        {
            if (_positionDirty && Context != null)
            {
                UpdatePosition(Context.Position.Value);
                _positionDirty = false;
            }
        }

        protected override void UpdatePositionBySizeOnChange()
        {
            if (Context == null)
            {
                return;
            }

            UpdatePosition(Context.Position.Value);
        }

        protected override void ApplyOffset(MapPosStruct pos)
        {
            // The offset always uses the default sector size on both axes, not the size of the
            // loaded sprite.
            SetOffset(pos, GlobalMapUtils.DefaultSectorSize, GlobalMapUtils.DefaultSectorSize);
        }

        protected override void ImageClickHandlerOnClickEvent()
        {
            base.ImageClickHandlerOnClickEvent();
            if (Context == null)
            {
                return;
            }

            MoveCallback();

            if (Controller != null && Holder != null)
            {
                // Scrolls to the sector's map position, passing the Holder's local position along
                // with it. This is skipped when either Controller or Holder is missing.
                Controller.MoveScrollViewToPos(Context.Position.Value, Holder.transform.localPosition);
            }
        }

        private void MoveCallback()
        {
            if (Context != null)
            {
                Context.OpenMenu();
            }
        }
    }
}

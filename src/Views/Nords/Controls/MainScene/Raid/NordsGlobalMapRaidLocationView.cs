/*
 * Raid location view whose image comes from a sector skin binding instead of the raid location's
 * own sprite. When the skin sprite changes, the image is replaced, the alpha is applied again, and
 * the position is recomputed from the new image size through ApplyOffset.
 */
using Assets.Views.Base.Common.Managing;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Controls.MainScene.Map.Raids;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Nords.Controls.MainScene.Raid
{
    public class NordsGlobalMapRaidLocationView : GlobalMapRaidLocationView
    {
        public SectorSkinLoadingBinding SkinLoadingBinding;

        protected override void Bind()
        {
            // Assigned before base.Bind, so that the base binding sees the skin sprite.
            Image = SkinLoadingBinding.CurrentSkinSprite;
            SkinLoadingBinding.CurrentSkinSprite.OnChange += SkinSpriteOnChange;
            base.Bind();
        }

        protected override void Unbind()
        {
            base.Unbind();
            SkinLoadingBinding.CurrentSkinSprite.OnChange -= SkinSpriteOnChange;
        }

        private void SkinSpriteOnChange()
        {
            Image = SkinLoadingBinding.CurrentSkinSprite;
            if (ImageRenderer)
            {
                ImageRenderer.SetAlpha(Alpha);
            }
            UpdatePositionBySizeOnChange();
        }

        /// <summary>
        /// Left empty so that the raid location value never replaces the skin image.
        /// </summary>
        protected override void UpdateSprite(GlobalMapRaidLocationContext.RaidLocationView value)
        {
        }

        protected override void ApplyOffset(MapPosStruct pos)
        {
            // The offset uses the image size truncated to integers.
            SetOffset(pos, (int)ImageSize.x, (int)ImageSize.y);
        }

        protected override void UpdatePositionBySizeOnChange()
        {
            // A skin change can arrive while no context is bound.
            if (Context == null)
            {
                return;
            }
            UpdatePosition(Context.Position.Value);
        }
    }
}

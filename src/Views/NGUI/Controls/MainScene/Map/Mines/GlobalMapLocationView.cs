/*
 * Shows one mine location on the global map. Bind finds the sprite holder, follows the context's
 * View property and applies its current value at once. A null view hides the holder; otherwise the
 * sprite is picked from kind and level and the item is positioned. The offset follows the sprite's
 * pixel size, and a click opens the context menu and scrolls the map to the item.
 */
using Assets.Model.Base.Gameplay.Locations.Mines;
using Assets.Views.Base.Common.Managing;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Controls.MainScene.Map.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Mines
{
    public class GlobalMapLocationView : GlobalMapItemView<GlobalMapLocationContext>
    {
        public SpriteRenderer Image;
        
        protected NativeSpriteHolder SpriteHolder;

        public override SpriteRenderer ImageRenderer { get { return Image; } }
        /// <summary>
        /// The default sector size while Image or its sprite is missing.
        /// </summary>
        public override Vector2 ImageSize { get { return Image == null || Image.sprite == null ? GlobalMapUtils.DefaultSectorSizeVec2 : Image.sprite.rect.size; } }

        protected override void Bind()
        {
            if (SpriteHolder == null)
            {
                // Found once among the parent objects and kept across later binds.
                SpriteHolder = gameObject.GetComponentInParent<NativeSpriteHolder>();
            }

            Context.View.OnChange += ViewOnChange;
            ViewOnChange();
        }

        private void ViewOnChange()
        {
            // A null view hides the item rather than unbinding it, so a later non-null view shows
            // it again.
            if (Context.View.Value == null)
            {
                Holder.SetActive(false);
                return;
            }

            Holder.SetActive(true);
            // The sprite is assigned before UpdatePosition, because ApplyOffset reads its rect.
            UpdateSprite();
            UpdatePosition(Context.Position);
        }

        protected virtual void UpdateSprite()
        {
            var spriteName = GlobalMapUtils.GetMineLocationSpriteName(Context.View.Value.Kind, Context.View.Value.Level);
            Image.sprite = SpriteHolder.GetSprite(spriteName);
        }

        protected override void Unbind()
        {
            Context.View.OnChange -= ViewOnChange;
        }

        protected override void ApplyOffset(MapPosStruct pos)
        {
            // With the default 300 cell, a 240-pixel sprite shifts by -29..30 on each axis; an
            // oversized sprite gets a negative emptiness.
            var image = Image.sprite;
            SetOffset(pos, (int)image.rect.width, (int)image.rect.height);
        }

        protected override void ImageClickHandlerOnClickEvent()
        {
            // The base handler runs before the null check; afterwards the menu opens and the
            // scroll view moves to this item's position.
            base.ImageClickHandlerOnClickEvent();
            if (Context == null)
                return;

            CallbackToggle();
            Controller.MoveScrollViewToPos(Context.Position, Holder.transform.localPosition);
        }

        protected void CallbackToggle()
        {
            if (Context != null)
            {
                Context.OpenMenu();
            }
        }
    }
}

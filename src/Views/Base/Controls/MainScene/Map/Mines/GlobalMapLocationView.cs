/*
 * Shows one mine location on the global map. Whenever the context's View changes, it hides the
 * holder for a null view, or else sets the sprite from the kind and level and moves the item to
 * its position. The sprites come from a NativeSpriteHolder found among the parents, and a click
 * opens the location menu and scrolls the map to it.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Common.Managing;
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using UnityEngine;
using NativeSpriteHolder = Assets.Views.Base.Common.Managing.NativeSpriteHolder;

namespace Assets.Views.Base.Controls.MainScene.Map.Mines
{
	public class GlobalMapLocationView : GlobalMapItemView<GlobalMapLocationContext>
	{
		public SpriteRenderer Image;

	    protected NativeSpriteHolder SpriteHolder;

		public override SpriteRenderer ImageRenderer
		{
			get { return Image; }
		}

		public override Vector2 ImageSize
		{
			// This checks Image and its sprite before reading the sprite's rect. The raid view checks
			// the sprite as well.
			get { return Image && Image.sprite ? Image.sprite.rect.size : GlobalMapUtils.DefaultSectorSizeVec2; }
		}

		protected override void Bind()
		{
            // The holder is looked up once, on the first Bind, and reused after that.
            if (SpriteHolder == null)
                SpriteHolder = gameObject.GetComponentInParent<NativeSpriteHolder>();

            Context.View.OnChange += ViewOnChange;

			ViewOnChange();
		}

		/// <summary>
		/// The sprite is set before UpdatePosition. ApplyOffset reads Image.sprite's rect, so a
		/// sprite must be assigned before it runs.
		/// </summary>
		private void ViewOnChange()
		{
			if (Context.View.Value == null)
			{
				Holder.SetActive(false);
				return;
			}
			Holder.SetActive(true);
            UpdateSprite();
            UpdatePosition(Context.Position);
		}

        protected virtual void UpdateSprite()
        {
            var name = GlobalMapUtils.GetMineLocationSpriteName(Context.View.Value.Kind, Context.View.Value.Level);
            Image.sprite = SpriteHolder.GetSprite(name);
        }

		protected override void Unbind()
		{
			Context.View.OnChange -= ViewOnChange;
		}

		/// <summary>
		/// Shifts by the actual sprite's pixel size, unlike raid locations, which use
		/// DefaultSectorSize.
		/// </summary>
		protected override void ApplyOffset(MapPosStruct pos)
		{
			Sprite sprite = Image.sprite;
		    SetOffset(pos, (int) sprite.rect.width, (int) sprite.rect.height);
		}

		/// <summary>
		/// The base handler runs first. The menu then opens, and the scroll view moves to the
		/// location's map position and holder.
		/// </summary>
		protected override void ImageClickHandlerOnClickEvent()
		{
			base.ImageClickHandlerOnClickEvent();
			if (Context == null)
			{
				return;
			}
			CallbackToggle();
            Controller.MoveScrollViewToPos(Context.Position, Holder.transform.localPosition);
		}

		protected void CallbackToggle()
		{
			if (Context != null)
				Context.OpenMenu();
		}
	}
}

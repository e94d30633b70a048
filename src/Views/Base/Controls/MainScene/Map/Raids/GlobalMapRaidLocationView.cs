/*
 * Shows one raid location on the global map. Bind subscribes to the context's View and refreshes
 * only when the context is initialized and its note is unchanged. Each refresh renames the
 * GameObject by note id, then shows or hides the holder, places it and picks a sprite by destroyed
 * state, type, story flag and attack flag. A click opens the raid menu and scrolls the map to the
 * location, except while the raid location wizard is active.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Common.Managing;
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using UnityEngine;
using NativeSpriteHolder = Assets.Views.Base.Common.Managing.NativeSpriteHolder;

namespace Assets.Views.Base.Controls.MainScene.Map.Raids
{
	public class GlobalMapRaidLocationView : GlobalMapItemView<GlobalMapRaidLocationContext>
	{
		public SpriteRenderer Image;
        protected NativeSpriteHolder SpriteHolder;

        public override SpriteRenderer ImageRenderer
        {
            get { return Image; }
        }

		public override Vector2 ImageSize
		{
            get { return Image && Image.sprite ? Image.sprite.rect.size : GlobalMapUtils.DefaultSectorSizeVec2; }
		}

		protected override void Bind()
		{
            if (SpriteHolder == null)
                SpriteHolder = gameObject.GetComponentInParent<NativeSpriteHolder>();

			Context.View.OnChange += ViewOnChange;
			// Otherwise the first display waits for View's OnChange. The menu alpha is still set
			// from the controller's current camera zoom on every Bind.
			if (Context.Initialized && !Context.NoteChanged)
			{
				ViewOnChange();
			}
			ChangeMenuAlpha(Controller.CurrentCameraZoom.Zoom, 
                Controller.CurrentCameraZoom.MinZoom, Controller.CurrentCameraZoom.MaxZoom);
		}


		protected override void Unbind()
		{
			Context.View.OnChange -= ViewOnChange;
		}
		/// <summary>
		/// A destroyed location stays visible even with a null view, because it only needs the
		/// destroyed sprite. A live location without a view is logged and hidden.
		/// </summary>
		private void ViewOnChange()
		{
			if (Context == null)
			{
				Debug.LogError("RaidLocationBinding: Context is null", gameObject);
				return;
			}
			gameObject.name = "RaidLocation#" + Context.NoteId;
			bool isDestroyed = Context.IsDestroyed.Value;
			GlobalMapRaidLocationContext.RaidLocationView value = Context.View.Value;
			if (!isDestroyed && value == null)
			{
				Debug.LogError("RaidLocation isn't destroyed, but View is NULL id = " + Context.NoteId);
				Holder.SetActive(false);
				return;
			}
			Holder.SetActive(true);
		    UpdatePosition(Context.Position);
			UpdateSprite(value);
		}

		protected virtual void UpdateSprite(GlobalMapRaidLocationContext.RaidLocationView value)
		{
		    if (!Image)
		    {
		        return;
		    }

			// Type -1 is only reached for destroyed locations, and for those the name is always
			// the destroyed sprite, so the id never appears in it.
			var type = value == null ? -1 : (int)value.Type;
		    var storyMission = value != null && value.IsStoryMission;
		    var isAttacking = value != null && value.IsAttacking;
			var spriteName = GlobalMapUtils.GetRaidLocationSpriteName(Context.IsDestroyed, type, storyMission, isAttacking);
			Image.sprite = SpriteHolder.GetSprite(spriteName);
		}

		/// <summary>
		/// Uses the fixed DefaultSectorSize (240 with CellSize 300) whatever the sprite's size, so
		/// the shift does not change when the sprite does.
		/// </summary>
		protected override void ApplyOffset(MapPosStruct pos)
		{
            SetOffset(pos, GlobalMapUtils.DefaultSectorSize, GlobalMapUtils.DefaultSectorSize);
		}

		/// <summary>
		/// While the raid location wizard is active, the map is not scrolled, so the view stays
		/// where the wizard placed it.
		/// </summary>
		protected override void ImageClickHandlerOnClickEvent()
		{
			base.ImageClickHandlerOnClickEvent();
			if (Context == null)
			{
				return;
			}
			Context.OpenMenu();
			if (!Assets.ViewModel.Base.Controls.Wizard.WizardManager.Wizards.RaidLocationActive)
                Controller.MoveScrollViewToPos(Context.Position, Holder.transform.localPosition);
		}
	}
}

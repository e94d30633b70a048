/*
 * Shows one raid location on the global map. Bind finds the sprite holder, subscribes to the View
 * property and applies the view at once only for an initialized context whose note hasn't changed.
 * It also sets the menu alpha from the controller's current zoom. Destroyed locations stay visible
 * even without view data, and their position uses the fixed sector size rather than the sprite
 * size.
 */
using System;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Views.Base.Common.Managing;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Controls.MainScene.Map.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.Radar;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Raids
{
    public class GlobalMapRaidLocationView : GlobalMapItemView<GlobalMapRaidLocationContext>
    {
        public SpriteRenderer Image;

        protected NativeSpriteHolder SpriteHolder;

        public override SpriteRenderer ImageRenderer { get { return Image; } }
        public override Vector2 ImageSize { get { return Image == null || Image.sprite == null ? GlobalMapUtils.DefaultSectorSizeVec2 : Image.sprite.rect.size; } }

        protected override void Bind()
        {
            if (SpriteHolder == null)
            {
                SpriteHolder = gameObject.GetComponentInParent<NativeSpriteHolder>();
            }

            Context.View.OnChange += ViewOnChange;
            // Otherwise the first display waits for the next View change.
            if (Context.Initialized && !Context.NoteChanged)
            {
                ViewOnChange();
            }
            ChangeMenuAlpha(Controller.CurrentCameraZoom.Zoom, Controller.CurrentCameraZoom.MinZoom, Controller.CurrentCameraZoom.MaxZoom);
        }

        protected override void Unbind()
        {
            Context.View.OnChange -= ViewOnChange;
        }

        private void ViewOnChange()
        {
            if (Context == null)
            {
                Debug.LogError("RaidLocationBinding: Context is null", gameObject);
                return;
            }

            // The GameObject name carries the note id, so each raid can be told apart in the
            // hierarchy.
            name = "RaidLocation#" + Context.NoteId;

            var isDestroyed = Context.IsDestroyed.Value;
            var view = Context.View.Value;

            // A destroyed location may lack view data and is still shown; a live location without
            // view data is logged and hidden.
            if (!isDestroyed && view == null)
            {
                Debug.LogError("RaidLocation isn't destroyed, but View is NULL id = " + Context.NoteId);
                Holder.SetActive(false);
                return;
            }

            Holder.SetActive(true);

            UpdatePosition(Context.Position);

            UpdateSprite(view);
        }

        protected virtual void UpdateSprite(GlobalMapRaidLocationContext.RaidLocationView value)
        {
            // The Unity boolean check also treats a destroyed renderer as missing.
            if(!Image)
                return;

            // Without view data the type becomes -1, and the story and attacking flags become
            // false for the sprite lookup.
            var type = (RaidLocationTypeId)(value != null ? (int)value.Type : -1);
            var storyMission = value != null && value.IsStoryMission;
            var attacking = value != null && value.IsAttacking;
            var spriteName = RaidLocationTypeIdExtension.GetRaidLocationSpriteName(type, Context.IsDestroyed, storyMission, attacking);
            Image.sprite = SpriteHolder.GetSprite(spriteName);
        }

        protected override void ApplyOffset(MapPosStruct pos)
        {
            // The fixed sector size gives the same shift as GlobalMapUtils.GetSectorOffset,
            // whatever sprite is shown.
            SetOffset(pos, GlobalMapUtils.DefaultSectorSize, GlobalMapUtils.DefaultSectorSize);
        }

        protected override void ImageClickHandlerOnClickEvent()
        {
            base.ImageClickHandlerOnClickEvent();
            if (Context == null)
                return;

            Context.OpenMenu();
            Controller.MoveScrollViewToPos(Context.Position, Holder.transform.localPosition);           
        }
    }
}

/*
 * Base for icon bindings that turn a content id into a sprite name on the attached UISprite. Bind
 * accepts a Path property holding a SceneObjectType, an int or a long, and subscribes to it if any
 * of these matches. OnChange reduces the value to one numeric id, and SetContentFrame formats that
 * id with Template. Template is "{0}" unless a subclass sets it before calling the base OnAwake.
 */
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    public abstract class BaseContentIconBinding : Binding
    {
        protected UISprite SpriteReceiver;
        protected Property<int> ContentIdInt;
        protected Property<long> ContentIdLong;
        protected Property<SceneObjectType> SceneObjectType;
        protected string Template = "{0}";
        protected UIWidget Widget;
        protected bool GetSceneObjectTypeById;

        protected override void OnAwake()
        {
            Widget = gameObject.GetComponent<UIWidget>();
            SpriteReceiver = gameObject.GetComponent<UISprite>();
            if (SpriteReceiver == null)
            {
                throw new System.NullReferenceException("SpriteReceiver == null");
            }
        }

        protected override void Bind()
        {
            // While the app model is inactive nothing is bound, and a later OnChange falls back to
            // the id -1.
            if (!Model.Base.AppModel.IsActive) return;

            var p = FindProperty(Path);
            if(p == null)
                return;

            // The chain stops at the first successful TryGetProperty, trying SceneObjectType
            // first, then int, then long.
            if (!p.TryGetProperty(out SceneObjectType) && 
                !p.TryGetProperty(out ContentIdInt) &&
                !p.TryGetProperty(out ContentIdLong))
            {
                return;
            }

            p.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            this.Unsubscribe(ref SceneObjectType);
            this.Unsubscribe(ref ContentIdInt);
            this.Unsubscribe(ref ContentIdLong);
        }

        protected override void OnChange()
        {
            // -1 remains when no typed property is bound, or when a bound SceneObjectType holds
            // null. The default template then gives the sprite name "-1".
            long contentId = -1;

            if (SceneObjectType != null && SceneObjectType.Value != null)
            {
                contentId = SceneObjectType.Value.Id;
            }
            else if (ContentIdInt != null)
            {
                contentId = ContentIdInt.Value;
            }
            else if (ContentIdLong != null)
            {
                contentId = ContentIdLong.Value;
            }

            SetContentFrame(contentId);

            BaseOnChange();
        }

        protected virtual void SetContentFrame(long contentId)
        {
            if (SpriteReceiver == null)
            {
                return;
            }

            SpriteReceiver.spriteName = string.Format(Template, contentId);
            SpriteReceiver.GetAtlasSprite();
        }
    }
}

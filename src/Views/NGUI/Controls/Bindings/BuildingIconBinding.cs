/*
 * Building icon binding that adds an optional level to the base content id, producing names like
 * "b_p_{id}" or "b_p_{id}_{level}". Bind runs the base lookup of Path first. If Level is set and
 * resolves to an int property, it subscribes the same OnChange to that property, so a change in
 * either value rebuilds the name.
 */
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    [AddComponentMenu("Braredex/Bindings/Game/Building Icon Binding")]
    public class BuildingIconBinding : BaseContentIconBinding
    {
        public BindingPath Level;
        protected Property<int> SceleObjectLevel;

        protected override void OnAwake()
        {
            // Set before base.OnAwake. It has two slots: the id and a level suffix built in
            // SetContentFrame.
            Template = "b_p_{0}{1}";
            base.OnAwake();
        }

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref Level);
        }

        protected override void Bind()
        {
            base.Bind();

            if(Level == null || Level.Empty)
                return;

            var p = FindProperty(Level);
            if (p == null)
                return;


            if (!p.TryGetProperty(out SceleObjectLevel))
            {
                return;
            }

            p.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            base.Unbind();
            this.Unsubscribe(ref SceleObjectLevel);
        }

        protected override void OnChange()
        {
            long contentId = -1;
            // Level 0 is both the default when no level property is bound and the value that
            // leaves out the suffix.
            var level = 0;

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

            if (SceleObjectLevel != null)
            {
                level = SceleObjectLevel.Value;
            }

            SetContentFrame(contentId, level);

            BaseOnChange();
        }

        /// <summary>
        /// This adds an overload next to the base SetContentFrame and does not override it. For
        /// example, id 5 at level 3 gives "b_p_5_3", and level 0 gives "b_p_5".
        /// </summary>
        protected virtual void SetContentFrame(long contentId, int level = 0)
        {
            if (SpriteReceiver == null)
            {
                return;
            }

            var contentLevel = level != 0 ? string.Format("_{0}", level) : string.Empty;
            SpriteReceiver.spriteName = string.Format(Template, contentId, contentLevel);

            SpriteReceiver.GetAtlasSprite();
        }
    }
}

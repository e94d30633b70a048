/*
 * Troop icon binding for the loading scene. Bind accepts the bound property as a scene object
 * type, an int content id or a long content id. SetContentFrame names the sprite "u_" followed by
 * the content id.
 */
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    [AddComponentMenu("Braredex/Bindings/Game/LoadingScene Troop Icon Binding")]
    internal class LoadingSceneTroopIconBinding : BaseContentIconBinding
    {
        protected override void Bind()
        {
            var property = FindProperty(Path);
            if (property == null)
            {
                return;
            }
            // The typed views are tried in order, and the first one that matches stops the chain.
            // A property of none of these types is left unsubscribed.
            if (!PropertiesHelper.TryGetProperty(property, out SceneObjectType) &&
                !PropertiesHelper.TryGetProperty(property, out ContentIdInt) &&
                !PropertiesHelper.TryGetProperty(property, out ContentIdLong))
            {
                return;
            }

            // The untyped property is subscribed, so a change of whichever kind matched triggers
            // OnChange.
            property.OnChange += OnChange;
        }

        /// <summary>
        /// Нарисовать нужный кадр анимации.
        /// </summary>
        /// <param name="contentId"></param>
        protected override void SetContentFrame(long contentId)
        {
            if (SpriteReceiver == null)
            {
                return;
            }

            // Uses a fixed "u_" prefix rather than the inherited Template.
            SpriteReceiver.spriteName = string.Format("u_{0}", contentId);
            SpriteReceiver.GetAtlasSprite();
        }
    }
}

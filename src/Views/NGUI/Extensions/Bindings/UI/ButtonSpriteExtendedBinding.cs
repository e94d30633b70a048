/*
 * Adds a second, boolean path to the multi-sprite selection: while that toggle is false the
 * disabled sprite is shown whatever the main value is, otherwise the base selection applies. Both
 * paths are registered, and both subscribe the same OnChange, so a change to either re-evaluates
 * the sprite.
 */
#region

using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

#endregion

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    public class ButtonSpriteExtendedBinding : MultiSpriteBinding
    {
        #region Variables

        public BindingPath TogglePath;
        public string disabledSprite;

        private Property<bool> _toggleProperty;

        #endregion

        #region Overrides of MultiSpriteBinding

        protected override void Bind()
        {
            base.Bind();

            var toggleProperty = FindProperty(TogglePath);
            if (toggleProperty == null)
            {
                return;
            }

            if (!toggleProperty.TryGetProperty(out _toggleProperty))
            {
                return;
            }
            // If TogglePath is missing or not a boolean, _toggleProperty stays null and the
            // binding behaves like a plain MultiSpriteBinding.
            toggleProperty.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            base.Unbind();
            if (_toggleProperty != null)
            {
                Unsubscribe(ref _toggleProperty);
            }
        }

        protected override void OnChange()
        {
            if (_toggleProperty != null)
            {
                if (!_toggleProperty.Value)
                {
                    SetNewValue(disabledSprite);
                    return;
                }
            }
            base.OnChange();
        }

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref TogglePath);
        }
        #endregion
    }
}

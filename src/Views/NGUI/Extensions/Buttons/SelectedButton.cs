/*
 * Shows one of three sprites on Target from a bound boolean and the collider state. ApplyNewValue
 * remembers the active or normal sprite, and UpdateSprite shows it while the collider is enabled,
 * or DisableSprite otherwise, then resizes the widget pixel-perfect.
 */
using Assets.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Buttons
{
    [AddComponentMenu("Braredex/Binding/Selected Button Binding")]
    public class SelectedButton : BooleanBinding
    {
        public UISprite Target;
        public string NormalSprite = "main_button";
        public string ActiveSprite = "main_button_pressed";
        public string DisableSprite = "main_button_disabled";

        private string _currentSprite = "main_button";

        /// <summary>
        /// Without a Collider this reads false, so the disabled sprite shows and setting it does
        /// nothing; the sprite refreshes only when the value actually changes.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                var col = GetComponent<Collider>();
                return col && col.enabled;
            }
            set
            {
                var col = GetComponent<Collider>();
                if (!col) return;

                if (col.enabled != value)
                {
                    col.enabled = value;
                    UpdateSprite();
                }
            }
        }


        protected override void OnAwake()
        {
            base.OnAwake();

            if (Target == null)
            {
                // Falls back to the first UISprite found on this object or its children.
                Target = GetComponentInChildren<UISprite>();
            }

            UpdateSprite();
        }

        private void UpdateSprite()
        {
            if (Target != null)
            {
                Target.spriteName = IsEnabled ? _currentSprite : DisableSprite;
                Target.MakePixelPerfect();
            }
        }

        protected override void ApplyNewValue(bool newValue)
        {
            _currentSprite = newValue ? ActiveSprite : NormalSprite;
            UpdateSprite();
        }
    }
}

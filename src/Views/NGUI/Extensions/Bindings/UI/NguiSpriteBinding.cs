/*
 * Sets the spriteName of the UISprite on the same GameObject from a bound property that may hold a
 * string, a UISpriteData or an int. Bind tries those types in that order, keeps the first that
 * matches, and subscribes OnChange. OnChange turns the value into a frame name and passes it to
 * SetNewFrame. SetNewFrame formats the name with Format, after passing Format through
 * TextBinding.LocalizeFormat. It then either makes the sprite pixel-perfect or only looks up its
 * atlas sprite.
 */
using System.Globalization;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("NGUI/NData/Sprite Binding")]
    public class NguiSpriteBinding : Binding
    {
        /// <summary>
        /// Logger keyed by the declaring type, which is found through reflection.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        protected UISprite SpriteReceiver;
        private Property<string> _stringProperty;
        private Property<int> _intgProperty;
        private Property<UISpriteData> _spriteDataProperty;

        /// <summary>
        /// Composite format applied to the frame name. For example, "icon_{0}" with an int value of
        /// 7 gives "icon_7".
        /// </summary>
        public string Format = "{0}";
        public bool MakePixelPerfect = true;

        protected override void OnAwake()
        {
            SpriteReceiver = gameObject.GetComponent<UISprite>();
        }

        protected override void Unbind()
        {
            base.Unbind();

            Unsubscribe(ref _intgProperty);
            Unsubscribe(ref _stringProperty);
            Unsubscribe(ref _spriteDataProperty);
        }

        protected override void Bind()
        {
            var p = FindProperty(Path);
            if (p == null)
            {
                return;
            }

            if (!p.TryGetProperty(out _stringProperty) && !p.TryGetProperty(out _spriteDataProperty) &&
                !p.TryGetProperty(out _intgProperty))
            {
                Log.Warn("Property is not found");
                return;
            }
            p.OnChange += OnChange;
        }
        
        protected override void OnChange()
        {
            var frameName = string.Empty;
            if (_stringProperty != null)
            {
                frameName = _stringProperty.Value;
            } else
            if (_intgProperty != null)
            {
                // The invariant culture keeps the number's text independent of the device's
                // culture settings.
                frameName = _intgProperty.Value.ToString(CultureInfo.InvariantCulture);
            } else
            if (_spriteDataProperty != null)
            {
                var spriteData = _spriteDataProperty.Value;
                // Missing sprite data gives an empty frame name. With the default Format this
                // produces an empty spriteName, so no sizing follows.
                frameName = spriteData == null ? string.Empty : spriteData.name;
            }

            SetNewFrame(frameName);

            base.OnChange();
        }

        protected virtual string MakeSpriteName(string value)
        {
            return string.Format(TextBinding.LocalizeFormat(Format), value);
        }

        protected virtual void SetNewFrame(string frameName)
        {
            if (SpriteReceiver != null)
            {
                SpriteReceiver.spriteName = MakeSpriteName(frameName);
                // The name is read back after assignment. If it is empty, the method stops here,
                // so no sizing is attempted without a sprite.
                if (string.IsNullOrEmpty(SpriteReceiver.spriteName))
                {
                    return;
                }
                if (MakePixelPerfect)
                {
                    SpriteReceiver.MakePixelPerfect();
                }
                else
                {
                    SpriteReceiver.GetAtlasSprite();
                }
            }
        }
    }
}

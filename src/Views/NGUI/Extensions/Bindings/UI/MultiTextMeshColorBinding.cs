/*
 * Colours a Unity TextMesh on the same object from a list, choosing the entry by a bound int index
 * or bool flag. Bind tries the int form first and the bool form second, and subscribes only if one
 * matches. OnChange checks the choice against Colors and writes it through the virtual
 * SetWidgetColor.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;
using System;
namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Bindings/Multi TextMesh Color Binding")]
    public class MultiTextMeshColorBinding : Binding
    {
        public List<Color> Colors;
        protected TextMesh TextMeshReceiver;
        protected Property<int> ColorIndex;
        protected Property<bool> ColorFlag;

        protected override void OnAwake()
        {
            // The receiver must be on the same object; Awake throws without it.
            TextMeshReceiver = gameObject.GetComponent<TextMesh>();
            if (TextMeshReceiver == null)
            {
                throw new NullReferenceException("TextMeshReceiver == null");
            }
        }

        protected override void Bind()
        {
            var property = FindProperty(Path);
            if (property == null)
            {
                return;
            }

            if (!PropertiesHelper.TryGetProperty(property, out ColorIndex) && !PropertiesHelper.TryGetProperty(property, out ColorFlag))
            {
                return;
            }

            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            this.Unsubscribe<int>(ref ColorIndex);
            this.Unsubscribe<bool>(ref ColorFlag);
        }

        protected override void OnChange()
        {
            // A missing or empty Colors list makes changes do nothing instead of throwing.
            if (Colors == null || Colors.Count == 0)
            {
                return;
            }

            if (ColorIndex != null)
            {
                var index = ColorIndex.Value;
                // The int index must lie in 0..Count-1, e.g. index 3 with three colours throws.
                if (index < 0 || index >= Colors.Count)
                {
                    throw new IndexOutOfRangeException(string.Format("ColorIndex is out of range! [value={0}] [count={1}]", index, Colors.Count));
                }
                SetWidgetColor(Colors[index]);
            }
            else if (ColorFlag != null)
            {
                // False picks Colors[0] and true Colors[1]; longer lists are allowed, but only
                // their first two colours can be reached this way.
                var flagIndex = ColorFlag.Value ? 1 : 0;
                if (Colors.Count < 2)
                {
                    throw new IndexOutOfRangeException(string.Format("Colors count < 2! [value={0}] [count={1}]", flagIndex, Colors.Count));
                }
                SetWidgetColor(Colors[flagIndex]);
            }

            BaseOnChange();
        }

        protected virtual void SetWidgetColor(Color color)
        {
            if (TextMeshReceiver == null)
            {
                return;
            }

            TextMeshReceiver.color = color;
        }
    }
}

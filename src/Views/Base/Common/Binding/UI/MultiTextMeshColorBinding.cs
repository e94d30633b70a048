/*
 * Sets a TextMesh colour from the Colors list, chosen by a bound int index or bool flag. Bind
 * tries the int form first, then the bool, and subscribes the property when either fits. OnChange
 * checks the index and passes the colour to SetWidgetColor, which subclasses can override. OnAwake
 * requires a TextMesh on the same object.
 */
namespace Assets.Views.Base.Common.Binding.UI
{
    using System;
    using System.Collections.Generic;

    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.Views.Base.Common.Binding.Core;
    using Assets.Views.Base.Common.Binding.Core.Helpers;

    using UnityEngine;

    // Binding TextMesh color by multiple colors. Binding indexing value
    [AddComponentMenu("Braredex/Bindings/Multi TextMesh Color Binding")]
    public class MultiTextMeshColorBinding : NguiBinding
    {
        public List<Color> Colors;

        protected TextMesh TextMeshReceiver;

        protected Property<int> ColorIndex;

        protected Property<bool> ColorFlag;

        protected override void OnAwake()
        {
            TextMeshReceiver = gameObject.GetComponent<TextMesh>();

            if (TextMeshReceiver == null)
                throw new NullReferenceException("TextMeshReceiver == null");
        }

        protected override void Bind()
        {
            var property = FindProperty(this.Path);
            if (property == null)
                return;

            if (!PropertiesHelper.TryGetProperty(property, out this.ColorIndex) &&
                !PropertiesHelper.TryGetProperty(property, out this.ColorFlag))
                return;

            // Subscribed through the untyped property, while Unbind releases it through the typed
            // fields.
            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref this.ColorIndex);
            Unsubscribe(ref this.ColorFlag);
        }

        protected override void OnChange()
        {
            if (this.Colors == null || this.Colors.Count == 0)
                return;

            int colorIndex;

            if (this.ColorIndex != null)
            {
                colorIndex = this.ColorIndex.Value;

                // An int index must fall inside Colors, so 3 with three colours throws.
                if (colorIndex < 0 || colorIndex >= this.Colors.Count)
                    throw new IndexOutOfRangeException(string.Format("ColorIndex is out of range! [value={0}] [count={1}]", colorIndex, this.Colors.Count));

                SetWidgetColor(this.Colors[colorIndex]);
            }
            else if (this.ColorFlag != null)
            {
                // false selects Colors[0] and true selects Colors[1]. More than two colours are
                // allowed, but the flag never uses the extra ones.
                colorIndex = this.ColorFlag.Value ? 1 : 0;

                if (this.Colors.Count < 2)
                    throw new IndexOutOfRangeException(string.Format("Colors count < 2! [value={0}] [count={1}]", colorIndex, this.Colors.Count));

                SetWidgetColor(this.Colors[colorIndex]);
            }

            BaseOnChange();
        }

        protected virtual void SetWidgetColor(Color color)
        {
            if (TextMeshReceiver == null)
                return;

            TextMeshReceiver.color = color;
        }
    }
}

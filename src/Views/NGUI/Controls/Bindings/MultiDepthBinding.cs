/*
 * Sets the depth of the object's UIWidget to one entry of Depths, chosen by a bound value. An int
 * property is used directly as the index, and a bool picks Depths[1] for true and Depths[0] for
 * false. A missing UIWidget throws in OnAwake, and an index outside Depths throws in OnChange.
 */
using System;
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    [AddComponentMenu("Braredex/Bindings/Multi Depth Binding")]
    public class MultiDepthBinding : Binding
    {
        protected UIWidget Widget;
        /// <summary>
        /// Контекст со значением пути.
        /// </summary>
        protected Property<int> ParamIndex;

        /// <summary>
        /// Используется вместо ParamIndex.
        /// Если флаг выставлен в true, то глубина будет установлена, соответственно, Depths[1]
        /// Если в false, то Depths[0]
        /// </summary>
        protected Property<bool> Enable;
        /// <summary>
        /// Значения глубины.
        /// </summary>
        public List<int> Depths = new List<int>();

        protected override void OnAwake()
        {
            Widget = gameObject.GetComponent<UIWidget>();
            if (Widget == null)
            {
                // Failing at startup makes a missing widget visible immediately instead of
                // surfacing later as silent depth changes.
                throw new NullReferenceException("Widget == null");
            }
        }

        protected override void Bind()
        {
            var property = FindProperty(Path);
            if (property == null)
            {
                return;
            }
            // The int view is tried first, and the bool view only if that fails. A property of
            // neither type is not subscribed.
            if (!PropertiesHelper.TryGetProperty(property, out ParamIndex) && !PropertiesHelper.TryGetProperty(property, out Enable))
            {
                return;
            }

            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref ParamIndex);
            Unsubscribe(ref Enable);
        }

        protected override void OnChange()
        {
            int param;
            // If both typed views are set, the int index takes precedence over the bool flag.
            if (ParamIndex != null)
            {
                param = ParamIndex;
            }
            else if (Enable != null)
            {
                param = Enable ? 1 : 0;
            }
            else
            {
                return;
            }

            // With Depths of [5, 10], true gives index 1 and depth 10. An int value of 2 would
            // throw with value 2 and count 2, and base.OnChange would not run.
            if (param < 0 || param >= Depths.Count)
            {
                throw new IndexOutOfRangeException(string.Format("ParamIndex is out of range! [value={0}] [count={1}]",
                    param, Depths.Count));
            }

            SetNewDepth(Depths[param]);

            base.OnChange();
        }

        /// <summary>
        /// Receives the chosen depth value from Depths, not the index. Subclasses can override it
        /// to apply the depth differently.
        /// </summary>
        protected virtual void SetNewDepth(int param)
        {
            if (Widget == null)
            {
                return;
            }
            Widget.depth = param;
        }
    }
}

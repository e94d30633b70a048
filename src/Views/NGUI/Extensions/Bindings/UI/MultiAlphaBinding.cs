/*
 * Picks the sprite's alpha from the Alpha list, using the bound property as an index. The property
 * may be an int, which is used directly, or a bool, which selects entry 1 when true and entry 0
 * when false; Bind tries the int first. An index outside the list throws rather than being
 * clamped.
 */
#region

using System;
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

#endregion

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [Serializable]
    [AddComponentMenu("Braredex/Bindings/Multi Alpha Binding")]
    public class MultiAlphaBinding : Binding
    {
        # region Variables

        public List<float> Alpha;

        protected UISprite SpriteReceiver;
        protected Property<int> ParamIndex;
        protected Property<bool> Enable;

        #endregion

        #region Overrides of Binding

        protected override void OnAwake()
        {
            SpriteReceiver = gameObject.GetComponent<UISprite>();
            if (SpriteReceiver == null)
            {
                throw new NullReferenceException("SpriteReceiver == null");
            }
        }

        protected override void Bind()
        {
            var property = FindProperty(Path);
            if (property == null)
            {
                return;
            }
            // Because of short-circuiting, the bool lookup runs only when the int lookup fails,
            // and the binding subscribes only if one of them succeeds.
            if (!property.TryGetProperty(out ParamIndex) && !property.TryGetProperty(out Enable))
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
            int index;
            if (ParamIndex != null)
            {
                index = ParamIndex.Value;
            }
            else
            {
                if (Enable != null)
                {
                    // Example: with Alpha {0.3, 1}, true gives alpha 1 and false gives 0.3.
                    index = Enable ? 1 : 0;
                }
                else
                {
                    return;
                }
            }

            // A bool property needs at least two entries; with an empty list every value throws.
            if (index < 0 || index >= Alpha.Count)
            {
                throw new IndexOutOfRangeException(string.Format("ParamIndex is out of range! [value={0}] [count={1}]",
                    index,
                    Alpha.Count));
            }

            SetNewAlpha(Alpha[index]);
            base.OnChange();
        }
        #endregion

        /// <summary>
        /// Subclasses may override how the chosen alpha is applied; here it goes onto the sprite
        /// found in OnAwake.
        /// </summary>
        protected virtual void SetNewAlpha(float alpha)
        {
            if (SpriteReceiver == null)
            {
                return;
            }
            SpriteReceiver.alpha = alpha;
        }
    }
}

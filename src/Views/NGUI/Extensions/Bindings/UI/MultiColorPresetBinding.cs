/*
 * Fills the inherited Values list from a global colour preset chosen by ColorsType.
 * LazySpritesFetch appends the preset once and then records success, so the calls from OnAwake and
 * Bind cannot add it twice. Entries already in Values stay in front of the preset.
 */
#region

using System;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

#endregion

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [Serializable]
    [AddComponentMenu("Braredex/Bindings/Multi Color Preset Binding")]
    public class MultiColorPresetBinding : MultiWidgetColorBinding
    {
        #region Variables

        public GlobalColorsList.ColorsListType ColorsType;

        #endregion

        private bool _spriteNamesFetched;

        #region Overrides of Binding

        protected override void OnAwake()
        {
            LazySpritesFetch();
            base.OnAwake();
        }

        protected override void Bind()
        {
            if (!LazySpritesFetch())
            {
                // On failure the binding still goes ahead with whatever Values holds.
                Debug.LogError("Cannot bind MultiColorPresetBinding to " + ColorsType + " type because we couldn't fetch MultiColorPresetBinding instance");
            }

            base.Bind();
        }
        #endregion

        protected bool LazySpritesFetch()
        {
            if (_spriteNamesFetched)
            {
                return true;
            }

            var values = GlobalColorsList.GetColors(ColorsType);

            // Null means no preset for this type; the flag stays false, so the next call tries
            // again.
            if (values == null)
            {
                return false;
            }

            Values.AddRange(values);

            _spriteNamesFetched = true;
            return true;
        }
    }
}

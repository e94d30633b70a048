/*
 * Fills the inherited Values list of a multi-colour binding from a global colour preset selected
 * by ColorsType, then relies on the base class for the rest. The fetch is tried in OnAwake and
 * again in Bind, and a flag keeps a successful fetch from appending the same colours twice.
 */
namespace Assets.Views.Base.Common.Binding.UI
{
    using System;

    using Assets.Views.Base.Common.Misc;

    using UnityEngine;

    [AddComponentMenu("Braredex/Bindings/Multi Color Preset Binding"), Serializable]
    public class MultiColorPresetBinding : MultiWidgetColorBinding
    {
        public GlobalColorsList.ColorsListType ColorsType; // Property type to fetch

        private bool _spriteNamesFetched;

        protected override void OnAwake()
        {
            // Runs before base.OnAwake, so the preset colours are already in Values at that point.
            LazySpritesFetch();
            base.OnAwake();
        }

        protected override void Bind()
        {
            if (!LazySpritesFetch())
                Debug.LogError("Cannot bind MultiColorPresetBinding to " + ColorsType + " type because we couldn't fetch MultiColorPresetBinding instance");

            base.Bind();
        }

        protected bool LazySpritesFetch()
        {
            if (this._spriteNamesFetched)
                return true;

            var containers = GlobalColorsList.GetColors(ColorsType);

            // A null result leaves the flag unset, so the next call tries again.
            if (containers == null)
                return false;

            Values.AddRange(containers);
            this._spriteNamesFetched = true;

            return true;
        }
    }
}

/*
 * Fills SpriteNames from a global icon-name list selected by SpritesType, then behaves as the
 * plain sprite-name binding. The fetch is tried in OnAwake and again in Bind, and a flag keeps a
 * successful fetch from appending the same names twice.
 */
namespace Assets.Views.Base.Common.Binding.UI
{
    using Assets.Views.Base.Common.Misc;

    using UnityEngine;

    public class MultiSpritePresetBinding : MultiSpriteBinding
    {
        public GlobalSpriteNamesList.IconsListType SpritesType;

        private bool _spriteNamesFetched;

        protected override void OnAwake()
        {
            // Runs before base.OnAwake assigns SpriteNames to Values.
            LazySpritesFetch();
            base.OnAwake();
        }

        protected override void Bind()
        {
            if (!LazySpritesFetch())
                Debug.LogError("Cannot bind MultiSpritePresetBinding to " + SpritesType + " type because we couldn't fetch GlobalSpriteNamesList instance");

            base.Bind();
        }

        protected bool LazySpritesFetch()
        {
            if (this._spriteNamesFetched)
                return true;

            var containers = GlobalSpriteNamesList.GetIconsNames(SpritesType);

            // A null result leaves the flag unset, so Bind can try again.
            if (containers == null)
                return false;

            this.SpriteNames.AddRange(containers);
            this._spriteNamesFetched = true;

            return true;
        }
    }
}

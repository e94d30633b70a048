/*
 * Fills the inherited SpriteNames list from GlobalSpriteNamesList for the chosen SpritesType, then
 * behaves as a MultiSpriteBinding.
 */
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    public class MultiSpritePresetBinding : MultiSpriteBinding
    {
        /// <summary>
        /// Set after a successful fetch, so a retry from Bind does not append the names a second
        /// time.
        /// </summary>
        bool _spriteNamesFetched;

        public GlobalSpriteNamesList.IconsListType SpritesType;

        protected override void OnAwake()
        {
            LazySpritesFetch();
            base.OnAwake();
        }

        protected override void Bind()
        {
            if (!LazySpritesFetch())
            {
                // The failure is only logged; binding still goes ahead with whatever names the
                // list already has.
                Debug.LogError("Cannot bind MultiSpritePresetBinding to "+SpritesType+ " type because we couldn't fetch GlobalSpriteNamesList instance");
            }
            base.Bind();
        }

        protected bool LazySpritesFetch()
        {
            if (_spriteNamesFetched)
            {
                return true;
            }
            var iconsNames = GlobalSpriteNamesList.GetIconsNames(SpritesType);
            if (iconsNames == null)
            {
                return false;
            }
            // The names are appended to any names already in the list.
            SpriteNames.AddRange(iconsNames);
            _spriteNamesFetched = true;
            return true;
        }
    }
}

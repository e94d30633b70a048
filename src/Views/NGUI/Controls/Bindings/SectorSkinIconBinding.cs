/*
 * Shows a sector skin sprite on the attached UISprite, based on a bound sector skin type or a
 * bound int content id. OnChange converts the bound value into an index in the sector skin icon
 * list. SetContentFrame looks up the name, adds "_preview" when Preview is set, and picks the
 * atlas: the regular atlas if it holds the sprite, otherwise the buyable one. Bind does nothing
 * while AppModel is inactive.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Common.UI;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    [AddComponentMenu("Braredex/Bindings/Game/Sector Skin Icon Binding")]
    public class SectorSkinIconBinding : Binding
    {
        public bool Preview = true;
        public Atlases AtlasesParams;

        protected Property<int> ContentIdInt;
        protected Property<SectorSkinType> SectorSkinType;
        protected UISprite SpriteReceiver;
        protected UIWidget Widget;

        #region Overrides
        /// <summary>
        /// A missing UISprite throws here, so the failure shows at startup rather than as an icon
        /// that never changes.
        /// </summary>
        protected override void OnAwake()
        {
            Widget = gameObject.GetComponent<UIWidget>();
            SpriteReceiver = gameObject.GetComponent<UISprite>();
            if (SpriteReceiver == null)
            {
                throw new NullReferenceException("SpriteReceiver == null");
            }
        }

        protected override void Bind()
        {
            // While the app model is inactive, nothing is subscribed and the sprite keeps its
            // current state.
            if (!AppModel.IsActive)
            {
                return;
            }

            var property = FindProperty(Path);
            if (property == null)
            {
                return;
            }

            // The skin type view is tried first, and the int view only if that fails. A property
            // of neither type is not subscribed.
            if (!PropertiesHelper.TryGetProperty(property, out SectorSkinType) &&
                !PropertiesHelper.TryGetProperty(property, out ContentIdInt))
            {
                return;
            }

            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref SectorSkinType);
            Unsubscribe(ref ContentIdInt);
        }

        protected override void OnChange()
        {
            // -1 marks no usable id, which makes SetContentFrame return without touching the
            // sprite.
            var id = -1;
            // A skin type property holding null leaves the id at -1 unless an int property is
            // bound instead.
            if (SectorSkinType != null && SectorSkinType.Value != null)
            {
                id = GlobalMapSectorsHelper.GetSectorSkin(SectorSkinType.Value.Id);
            }
            else if (ContentIdInt != null)
            {
                id = ContentIdInt;
            }

            SetContentFrame(id);

            base.OnChange();
        }
        #endregion

        /// <summary>
        /// Нарисовать нужный кадр анимации.
        /// </summary>
        /// <param name="contentId"></param>
        protected virtual void SetContentFrame(int contentId)
        {
            if (SpriteReceiver == null)
            {
                return;
            }

            var iconNames = GlobalSpriteNamesList.GetIconsNames(GlobalSpriteNamesList.IconsListType.SectorSkins);
            // An id outside the icon list leaves the current sprite unchanged.
            if (contentId < 0 || contentId >= iconNames.Count)
            {
                return;
            }
            
            var spriteName = iconNames[contentId];

            // The preview variant is the same name with "_preview" appended.
            if (Preview)
            {
                spriteName += "_preview";
            }

			// The atlas is switched only when both atlases are assigned; otherwise the sprite
			// keeps its current atlas.
			if (AtlasesParams.RegularSectorAtlas != null && AtlasesParams.BuyableSectorAtlas != null)
			{
				var regularSprite = AtlasesParams.RegularSectorAtlas.GetSprite(spriteName);
				// A null result means the regular atlas lacks the sprite, so the buyable atlas is
				// used.
				SpriteReceiver.atlas = regularSprite == null ? AtlasesParams.BuyableSectorAtlas : AtlasesParams.RegularSectorAtlas;
			}

            SpriteReceiver.spriteName = spriteName;
            SpriteReceiver.GetAtlasSprite();
        }

        [Serializable]
        public class Atlases
        {
            public UIAtlas RegularSectorAtlas;
            public UIAtlas BuyableSectorAtlas;
        }
    }
}

/*
 * Troop icon binding whose sprite is named "u_" plus the content id, or "u_{0}_p" for troops with
 * support parameters when TransparentStrategy is on. It chooses the mutant or regular troop atlas
 * from the resolved troop type. That type comes from the bound scene object type, or from static
 * data by id when none is bound.
 */
using System;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    [AddComponentMenu("Braredex/Bindings/Game/Troop Icon Binding")]
    public class TroopIconBinding : BaseContentIconBinding
    {
        [Serializable]
        public class Atlases
        {
            public UIAtlas RegularTroopsAtlas;
            public UIAtlas MutantTroopsAtlas;
        }
        
        /// <summary>
        /// Enables the "_p" sprite variant for troops whose type has support parameters.
        /// </summary>
        public bool TransparentStrategy;
        public Atlases AtlasesParams;

        private UIAtlas _atlas;

        public TroopIconBinding()
        {
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            Template = "u_{0}";
            GetSceneObjectTypeById = TransparentStrategy;
        }

        #region Overrides
        protected override void SetContentFrame(long contentId)
        {
            if (SpriteReceiver == null)
            {
                return;
            }
            var iconTemplate = Template;
            // A bound scene object type takes precedence over looking the type up by content id.
            var type = SceneObjectType == null ? StaticData.GetObjectType((int)contentId) : SceneObjectType.Value;
            // With the strategy on, content id 12 of a troop with support parameters becomes
            // "u_12_p". An unresolved type keeps the plain template.
            if (TransparentStrategy && type != null && type.TroopsInfo.SupportParameters != null)
            {
                iconTemplate = "u_{0}_p";
            }

            // The mutant atlas is chosen from the resolved type, whether bound or looked up by id.
            _atlas = type != null && ((TroopsTypeId)type.Id).IsMutant() ? AtlasesParams.MutantTroopsAtlas : AtlasesParams.RegularTroopsAtlas;
			SpriteReceiver.atlas = _atlas;
            SpriteReceiver.spriteName = string.Format(iconTemplate, contentId);
            SpriteReceiver.GetAtlasSprite();
        }

        private bool CheckIfIsMutant()
        {
            if (SceneObjectType == null || SceneObjectType.Value == null)
            {
                return false;
            }
            var id = (TroopsTypeId)SceneObjectType.Value.Id;
            return id.IsMutant();
        }
        #endregion
    }
}

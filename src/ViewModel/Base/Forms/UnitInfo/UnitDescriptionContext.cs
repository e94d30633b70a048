/*
 * Fills the descriptive part of the unit info form from a scene object type: description, group
 * and kind texts, a category id, the raw type, and flags for the view. Robots and other troops
 * take separate branches. Robots get a fixed kind and take their id and level from the user's
 * buying record. Other troops get an icon index, a strategy flag and the tech button flag. The
 * tech type passed to Set is kept, so that OnOpenTechnology can later open the tech info form for
 * it.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.TechInfo;

namespace Assets.ViewModel.Base.Forms.UnitInfo
{
    public class UnitDescriptionContext : SimpleContext
    {
        // info
        public readonly StringProperty FullDescription = new StringProperty();
        public readonly StringProperty TroopType       = new StringProperty();
        public readonly StringProperty UnitPurpose     = new StringProperty();
        //other
        public readonly BoolProperty ShowOpenTechButton = new BoolProperty();
        public readonly BoolProperty IsRobot            = new BoolProperty();
        public readonly BoolProperty IsStrategy         = new BoolProperty();
        public readonly IntProperty IconIndex           = new IntProperty();
        //robot
        public readonly IntProperty CurrentId    = new IntProperty();
        public readonly IntProperty RobotId      = new IntProperty();
        public readonly IntProperty RobotLevel   = new IntProperty();
        public readonly IntProperty TroopCategoryId = new IntProperty();
        public readonly StringProperty AnimationPrefabPath   = new StringProperty();
        public readonly StringProperty Avatar                = new StringProperty();
        public readonly Property<SceneObjectType> TroopObjectType = new Property<SceneObjectType>();

        /// <summary>
        /// Written by every Set call and read only by OnOpenTechnology; it is null when the caller
        /// passes no tech type, as UnitInfoContext does for foreign troops.
        /// </summary>
        private SceneObjectType _techType = null;

        public void Set(UserReadContext user, SceneObjectType type, int? techLevel, SceneObjectType techType)
        {
            _techType = techType;
            TroopsGroupId groupType;
            TroopsKindId kind;
            if(type.TroopsInfo.GroupId != TroopsGroupId.Robots)
            {
                IsRobot.Set(false);
                groupType = type.TroopsInfo.GroupId;
                kind      = type.TroopsInfo.KindId;
                CurrentId.Set(type.Id);
                // Maps the kind to icon slot 0, 1 or 2; any other kind leaves IconIndex at the
                // value a previous Set left.
                switch(type.TroopsInfo.KindId)
                {
                    case TroopsKindId.Attacking:
                        IconIndex.Set(0);
                        break;
                    case TroopsKindId.Defensive:
                        IconIndex.Set(1);
                        break;
                    case TroopsKindId.Recon:
                        IconIndex.Set(2);
                        break;
                }
                // A type counts as strategy when its troops info carries support parameters.
                IsStrategy.Set(type.TroopsInfo.SupportParameters != null);

                // True only for a non-null, non-zero tech level below 20; for example 5 shows the
                // button, while null, 0 or 20 hide it.
                ShowOpenTechButton.Set(techLevel != null && ((techLevel != 0 && techLevel != null) && techLevel < 20));
            }
            else
            {
                // This branch leaves CurrentId, IconIndex, IsStrategy and ShowOpenTechButton as a
                // previous Set left them.
                IsRobot.Set(true);
                // for robots group it does not really matter
                groupType = TroopsGroupId.Robots;
                kind      = TroopsKindId.Defensive;

                // When the user has no buying record for this type, RobotId and RobotLevel keep
                // their earlier values.
                var levels = user.Buying.GetBuyingObject(type);
                if(levels != null)
                {
                    RobotId.Set(levels.TypeId);
                    RobotLevel.Set(levels.Level);
                }
            }
            TroopObjectType.Set(type);
            FullDescription.Set(type.Description);
            TroopType.Set(TroopsTypeInfoHelper.GetUnitGroup(groupType));
            UnitPurpose.Set(TroopsTypeInfoHelper.GetUnitKind(kind));
            // The category is looked up from the type id alone and exposed as an int.
            TroopCategoryId.Set((int)TroopsItemHelper.GetTroopType(type.Id));
        }

        public void OnOpenTechnology()
        {
            // Does nothing when Set was given no tech type.
            if(_techType != null)
                AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(_techType));
        }
    }
}

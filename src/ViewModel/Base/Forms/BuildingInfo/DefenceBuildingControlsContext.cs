/*
 * Backs the repair and improve controls of a defensive building's info form. Set captures the
 * object as a user reference and writes the visibility flags once, at that moment. Improve is
 * hidden for broken buildings and for the robot type with the highest level-1 defence bonus in the
 * defensive-buildings shop tab. OnRepair runs a repair command on the stored reference. OnImprove
 * opens the building shop on the object's slot, passing the same reference as the current robot.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.BuildingShop;
using System.Collections.Generic;

namespace Assets.ViewModel.Base.Forms.BuildingInfo
{
    public class DefenceBuildingControlsContext : SimpleContext
    {
        public readonly BoolProperty IsBroken = new BoolProperty();
        public readonly BoolProperty ImproveButtonVisibility = new BoolProperty();

        private UserRef<SceneObject> _soRef;
        
        public DefenceBuildingControlsContext()
        {
            
        }

        public void Set(UserReadContext user, SceneObject so)
        {
            // Wrapping the object lets the handlers resolve it again under their own user
            // contexts.
            _soRef = new UserRef<SceneObject>(user, so);

            IsBroken.Set(so.BuildingInfo.Broken);
            // For example, a working robot whose type is not the strongest shows the button. A
            // broken building never does.
            ImproveButtonVisibility.Set((so.TypeId != GetTypeIdOfLastDefBuilding(user)) && !so.BuildingInfo.Broken);
        }

        public void OnRepair()
        {
            // The command receives the reference rather than a resolved object.
            new RepairBuildingCmd(_soRef).Execute();
        }

        public void OnImprove()
        {
            // A read context is enough, because only the slot id is read before the form opens.
            using (var user = AppModel.ReadUser())
            {
                var sceneObject = _soRef.Get(user);
                var slotId = sceneObject.GraphicsInfo.SlotId;
                AppViewModel.Forms.Open(FormType.BuildingShopForm, new BuildingShopContext.State
                {
                    SlotId = slotId,
                    CurrentRobotRef = _soRef
                });
            }
        }

        /// <summary>
        /// Returns -1 when the tab is missing or empty. Otherwise the first loop stops at the first
        /// robot type, and the second compares each later robot's level-1 DefenceBonusPoints,
        /// keeping the strictly higher one. For example, robots with 10, 25 and 25 points yield the
        /// first 25, because ties keep the earlier type.
        /// </summary>
        private int GetTypeIdOfLastDefBuilding(UserReadContext user)
        {
            List<SceneObjectType> defensiveBuildingList;
            SceneObjectType lastDefBuildingType = null;

            if (user.Buying.ShopTabs.TryGetValue((int) BuildingShopContext.Tabs.DefensiveBuildings, out defensiveBuildingList))
            {
                if (defensiveBuildingList.Count == 0)
                {
                    return -1;
                }

                int i = 0;
                for (; i < defensiveBuildingList.Count; i++)
                {
                    lastDefBuildingType = defensiveBuildingList[i];

                    if (IsRobot(lastDefBuildingType))
                    {
                        break;
                    }
                }

                // Steps past the entry the first loop stopped on, so it is not compared with
                // itself.
                i++;
                for (; i < defensiveBuildingList.Count; i++)
                {
                    SceneObjectType objectType = defensiveBuildingList[i];

                    if (IsRobot(objectType) &&
                        lastDefBuildingType.BuildingInfo.GetLevelInfo(1).DefenceBonusPoints < objectType.BuildingInfo.GetLevelInfo(1).DefenceBonusPoints)
                    {
                        lastDefBuildingType = objectType;
                    }
                }
            }

            return lastDefBuildingType != null ? lastDefBuildingType.Id : -1;
        }

        private static bool IsRobot(SceneObjectType type)
        {
            // DefensiveKind is nullable. Types without a value never count as robots.
            return type.BuildingInfo.DefensiveKind.HasValue
                && type.BuildingInfo.DefensiveKind.Value == DefensiveKind.Robot;
        }
    }
}

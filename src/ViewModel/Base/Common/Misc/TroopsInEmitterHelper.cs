/*
 * Supports the emitter's mutation tab: it finds which of the app user's ally units in a given
 * emitter location can be mutated, decides from the emitter level whether mutation is allowed, and
 * puts the required-level header on the troop list. The emitter is matched by its negated id, the
 * same sign convention GetMapPos in TroopsInfoHelper uses when it reads negative ids as locations.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Controls;

#endregion

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class TroopsInEmitterHelper
    {
        //Эта функция только ставит надпись о необходимом левеле
        public static void SetRequiredEmmitterInfo(UserReadContext user, IEnumerable<ViewModel.Base.Forms.TroopsInfo.TroopItem.TroopItemContext> troops, TroopsGroupId groupId, int emitterLevel)
        {
            var header = Localizer.Instance.Localize("forms-emitter-convertionTab-requiredEmitterLevel");
            var resLevel = user.Troops.GetRequiredLevelForMutation(groupId);
            bool hasResLvl = emitterLevel < resLevel;
            var resLvlHeader = String.Format(header, resLevel);
            troops.First().SendTroop.SetHeader(hasResLvl, resLvlHeader);
        }

        /// <summary>
        /// Gives None when there is no emitter level, and otherwise Forbidden below the required
        /// level and Allowed at or above it. A Forbidden input always wins. Example: level 3
        /// against a requirement of 5 gives Forbidden, while level 5 gives Allowed.
        /// </summary>
        public static TroopMutationType GetTroopsMutationType(UserReadContext user, int? emitterLevel, TroopsGroupId groupId, TroopMutationType troopMutationType)
        {
            var mutationType = TroopMutationType.None;
            if (emitterLevel != null)
            {
                mutationType = (emitterLevel.Value < user.Troops.GetRequiredLevelForMutation(groupId)) ? TroopMutationType.Forbidden : TroopMutationType.Allowed;
            }
            if (troopMutationType == TroopMutationType.Forbidden)
            {
                mutationType = TroopMutationType.Forbidden;
            }
            return mutationType;
        }

        //Получаем из изъима доступные юниты
        public static Dictionary<SceneObjectType, TroopsCount> GetTroopsInEmitter(UserReadContext user, Location emitter)
        {
            var noTroopsResult = new Dictionary<SceneObjectType, TroopsCount>();
            // Ally units of the current app user whose target is this emitter, matched through its
            // negated id.
            var allFriendlys = TroopsFilterHelper.GetFilteredTroops(user, TroopsFilterCategories.AllyUnitInEmitter, new TroopsFilterHelper.FilterSettings
            {
                OwnerId = AppModel.UserId,
                TargetId = -emitter.Id,
                MapObjTypeId = MapObjectTypeId.UserOrLocation,
            });

            // An empty dictionary is returned when nothing matches; otherwise the units are
            // narrowed to those the tower's antigen allows to mutate.
            return allFriendlys.Count == 0 
                ? noTroopsResult 
                : TroopsFilterHelper.GetAvailableForMutationTroops(allFriendlys, emitter.GameData.TowerData.Antigen);
        }
    }
}

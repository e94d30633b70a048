/*
 * Finds the scene object a quest-info form should show for a quest, reading only the quest's first
 * completion. GetRequiredSceneObject checks the building, then technology, then troops conditions,
 * and either calls the matching helper or repeats its lookup inline. The objects come from the
 * user's buying catalogue, sector buildings or technologies.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.ViewModel.Base.Forms.Questinfo {
	public static class RequiredSceneObjectHelper {
		/// <summary>
		/// New and Completed quests show the purchasable object for the building type. In progress,
		/// a quest needing one building prefers the highest-level building of that type in
		/// progress. Otherwise, when the type's level 1 lists resources or a storage limit, an
		/// existing building one level below the required level is shown. Example: a required level
		/// of 3 picks a level 2 building if one exists, else the purchasable object. Other states
		/// give null.
		/// </summary>
		public static SceneObject GetConstructionQuestSceneObject(UserReadContext user, QuestState state) {
			if (state == null || state.Completions == null || state.Completions.Count == 0)
				return null;
			var completion = state.Completions[0];
			var building = completion != null ? completion.ByBuilding : null;
			if (building == null)
				return null;
		    switch (state.StateId)
		    {
		        case QuestStateId.New:
		        case QuestStateId.Completed:
					return user.Buying.GetBuyingObject(StaticData.GetObjectType(building.SotId));
		        case QuestStateId.InProgress:
					if ( building.CountRequired == 1 ) {
						var quested = user.Sector.GetBuildingWithMaxLevelInProgress(building.SotId,0,building.Level);
						return quested ?? user.Buying.GetBuyingObject(StaticData.GetObjectType(building.SotId));
					}
					var buildingInfo = user.Buying.GetBuyingObject(StaticData.GetObjectType(building.SotId));
					// Non-building types give null here, so GetLevelInfo below is only reached for
					// building types.
					if (!buildingInfo.Type.IsBuilding) return null;
					var levelInfo = buildingInfo.Type.BuildingInfo.GetLevelInfo(1);
					if (levelInfo.Resources != null && !levelInfo.Resources.IsEmpty() ||
					    (levelInfo.StorageLimit != null && !levelInfo.StorageLimit.IsEmpty())) {
						var quested = user.Sector.GetBuildings(building.SotId, 1).FirstOrDefault(so => so.Level == building.Level - 1);
						return quested ?? buildingInfo;
					}
					return buildingInfo;
		    }
			return null;
		}

		public static SceneObject GetTechnologyQuestSceneObject(UserReadContext user, QuestState state) {
			if (state == null || state.Completions == null || state.Completions.Count == 0 ||
				state.Completions[0].ByTechnology == null)
				return null;
			int sotId = state.Completions [0].ByTechnology.SotId;
			return user.Technologies [sotId];
		}

		public static SceneObject GetTroopsQuestSceneObject(UserReadContext user, SceneObjectType scType) {
			return user.Buying.GetBuyingObject(scType);
		}

		public static SceneObject GetRequiredSceneObject(UserReadContext user, QuestState state) {
			if (state == null || state.Completions == null || state.Completions.Count == 0)
				return null;
			if (state.Completions [0].ByBuilding != null)
				return GetConstructionQuestSceneObject(user, state);
			if (state.Completions [0].ByTechnology != null) {
				int sotId = state.Completions [0].ByTechnology.SotId;
				return user.Technologies [sotId];
			}

			if (state.Completions [0].ByTroops != null)
				return user.Buying.GetBuyingObject(StaticData.GetObjectType((int)state.Completions [0].ByTroops.TroopsTypeId));
			return null;
		}
	}
}

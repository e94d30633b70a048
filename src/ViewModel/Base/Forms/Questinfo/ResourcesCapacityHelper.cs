/*
 * Decides whether a reward of money, uranium and titanite fits under the user's storage limits,
 * then either runs the caller's action at once or opens a capacity alert first.
 * CheckResourcesLosses reads the user once and sends each positive amount through CalculateLosses.
 * CalculateLosses works out the overflow and, when an amount does not fit, asks
 * CheckResourceStoreBuildings for a storage building to suggest. In the alert, confirming runs the
 * action; on the branches that offer cancel, cancelling opens building info for the suggested
 * building.
 */
using System;
using System.Linq;
using Assets.ViewModel.Base.Popups;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
	public static class ResourcesCapacityHelper
	{
		/// <summary>
		/// Picks a building of type sotId to point the player at, or returns null. With none built,
		/// it returns the buying object for the type. When the number of buildings at MaxLevel
		/// equals the type's saleable Limit, it returns null. When every built one is at MaxLevel
		/// but the limit is not reached, it returns the buying object again. Otherwise the
		/// highest-level building whose Level differs from its LevelInfos length wins, and the
		/// first one wins on ties.
		/// </summary>
		public static SceneObject CheckResourceStoreBuildings(UserReadContext user, int sotId)
		{
			var buildings = user.Sector.GetBuildingsByType(sotId).ToList();
			SceneObject building = null;
			if (buildings.Count == 0) building = user.Buying.GetBuyingObject(StaticData.GetObjectType(sotId));
			else
			{
				var maxUpgradedBuildingCount = buildings.Count(b => b.Level == b.MaxLevel);
				if (maxUpgradedBuildingCount != buildings[0].Type.SaleableInfo.Limit)
					if (buildings.Count - maxUpgradedBuildingCount == 0) building = user.Buying.GetBuyingObject(StaticData.GetObjectType(sotId));
					else
					{
						// The search starts at 0 and uses a strict greater-than, so a level-0
						// building is never picked; with levels 2, 4 and 4, the first level-4
						// building is kept.
						var maxLevel = 0;
						foreach (var sceneObject in buildings.Where(b => b.Level != b.Type.BuildingInfo.LevelInfos.Length))
						{
							if (sceneObject.Level <= maxLevel) continue;
							building = sceneObject;
							maxLevel = sceneObject.Level;
						}
					}
			}
			return building;
		}

		/// <summary>
		/// Losses is the amount that would not fit. Example: limit 1000, raw 900, reward 250 gives
		/// 1000-900-250 = -150, so 150 is lost. When the reward fits, losses is 0.
		/// </summary>
		private static SceneObject CalculateLosses(UserReadContext user, out double losses, double limit, double rawValue, double rewardValue, out bool resourceCapacityEnough)
		{
			SceneObject checkBuilding = null;
			losses = limit - rawValue - rewardValue;
			losses = losses < 0 ? Math.Abs(losses) : 0;
			// This matches losses being zero, but it is kept as a separate flag; a building
			// lookup, with type id 109, is made only when the amount overflows.
			resourceCapacityEnough = limit - rawValue >= rewardValue;
			if(!resourceCapacityEnough)
				checkBuilding =	CheckResourceStoreBuildings(user, 109);
			return checkBuilding;
		}

		/// <summary>
		/// Null rewards skip all checks and run callbackCommand synchronously. Otherwise
		/// callbackCommand runs right away only when every checked amount fits; if one does not, it
		/// runs only after the player confirms in the popup.
		/// </summary>
		public static void CheckResourcesLosses(Resources rewardResources, Action callbackCommand, bool showOkButton = true)
		{
			if (rewardResources == null)
			{
				callbackCommand();
				return;
			}
			int? targetSlot = null;
			var allCapacityEnough = true;
			var anyRewardEnabled = true;
			var metalCapacityEnough = true;
			var chemicalCapacityEnough = true;
			// building is kept as a UserRef, and the last popup branch passes that ref, not a
			// SceneObject, to BuildingInfoContext after the read context has been disposed.
			var building = new UserRef<SceneObject>();
			Assets.Model.Base.Gameplay.Common.SceneObjectTypes.SceneObjectType sot = null;
			SceneObject checkBuilding = null;
			var willBeLost = new Resources();
			using (var user = AppModel.ReadUser())
			{
				// Only positive rewards are checked. Each call writes its overflow into the
				// matching field of willBeLost and sets its own flag, so a zero reward leaves its
				// flag true.
				if (rewardResources.Money > 0)
				{
					checkBuilding = CalculateLosses(user, out willBeLost.Money, user.Resources.ResourcesLimit.Money,
						user.Resources.Raw.Money, rewardResources.Money, out chemicalCapacityEnough) ?? checkBuilding;
					if (checkBuilding != null) building = UserRef.Make(user, checkBuilding);
				}
				if (rewardResources.Uranium > 0)
				{
					checkBuilding = CalculateLosses(user, out willBeLost.Uranium, user.Resources.ResourcesLimit.Uranium,
						user.Resources.Raw.Uranium, rewardResources.Uranium, out allCapacityEnough) ?? checkBuilding;
					if (checkBuilding != null) building = UserRef.Make(user, checkBuilding);
				}
				if (rewardResources.Titanite > 0)
				{
					checkBuilding = CalculateLosses(user, out willBeLost.Titanite, user.Resources.ResourcesLimit.Titanite,
						user.Resources.Raw.Titanite, rewardResources.Titanite, out metalCapacityEnough) ?? checkBuilding;
					if (checkBuilding != null) building = UserRef.Make(user, checkBuilding);
				}
				// checkBuilding keeps the last non-null result across the checks, so a later
				// resource that fits does not clear it when an earlier one overflowed.
				if (!metalCapacityEnough || !allCapacityEnough || !chemicalCapacityEnough)
				{
					anyRewardEnabled = false;
					if (checkBuilding != null)
					{
						// targetSlot and sot are read while the user context is still open,
						// because the cancel handler that uses them runs later, after the popup
						// answers.
						targetSlot = user.Sector.GetTargetSlot(building.Get(user).TypeId);
						sot = building.Get(user).Type;
					}
				}
			}
			if (anyRewardEnabled)
			{
				callbackCommand();
			}
			else
			{
				var state = new CapacityAlertPopupContext.State();
				Action<bool> setChoice = value => { if (value) callbackCommand(); };
				// There is no building to suggest, for example when the stores have reached their
				// saleable limit, so the alert only reports the loss and offers no cancel.
				if (checkBuilding == null)
				{
					state.ShowCancel = false;
					state.ShowOk = showOkButton;
					state.ResourcesWillLost = willBeLost;
					state.SetChoice = setChoice;
					AppViewModel.Popups.Open(PopupType.CapacityAlertPopup, state);
				}
				else if (checkBuilding.Level == 0)
				{
					// A level-0 object counts as not yet built, so cancel opens building info by
					// type and target slot rather than by instance.
					state.ShowCancel = true;
					state.ShowOk = showOkButton;
					state.ResourcesWillLost = willBeLost;
					setChoice = value =>
					{
						if (value)
							callbackCommand();
						else
							AppViewModel.Forms.Open(FormType.BuildingInfoForm,
								new Assets.ViewModel.Base.Forms.BuildingInfo.BuildingInfoContext.State(sot, targetSlot));
					};
					state.SetChoice = setChoice;
					AppViewModel.Popups.Open(PopupType.CapacityAlertPopup, state);
				}
				else
				{
					// For an existing building, cancel opens its info form from the UserRef.
					state.ShowCancel = true;
					state.ShowOk = showOkButton;
					state.ResourcesWillLost = willBeLost;
					setChoice = value =>
					{
						if (value)
							callbackCommand();
						else
							AppViewModel.Forms.Open(FormType.BuildingInfoForm,
								new Assets.ViewModel.Base.Forms.BuildingInfo.BuildingInfoContext.State(building));
					};
					state.SetChoice = setChoice;
					AppViewModel.Popups.Open(PopupType.CapacityAlertPopup, state);
				}
			}
		}
	}
	
}

/*
 * Tells the player that a building of the same group, or a technology, is already in progress, and
 * offers an instant boost or the purchase of a disabled worker. Refresh resolves the in-progress
 * object from the state's scene object, keeps a ref to it, and fills the titles, worker price and
 * boost cost. RefreshOnNormalized then updates the remaining time and boost texts from that ref.
 * The private fields set during refreshes are read by OnBoostClick, which either buys the boost or
 * opens the boost form.
 */
using System;
using System.Linq;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Boost;

namespace Assets.ViewModel.Base.Popups
{
	public class ConstructionAvailabilityContext : PopupContextRefreshable<ConstructionAvailabilityContext.State>
	{
		public readonly BoolProperty WorkerBuyingAvailable = new BoolProperty();
		public readonly StringProperty LeftTime = new StringProperty();
		public readonly StringProperty Title = new StringProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty Reccomendation = new StringProperty();
		public readonly StringProperty BoostText = new StringProperty();
		public readonly StringProperty BoostCost = new StringProperty();
		public readonly StringProperty WorkerPrice = new StringProperty();
		public readonly IntProperty FreeBoost = new IntProperty();

		public readonly BoolProperty DisabledWorkerExistance = new BoolProperty();
		public readonly BoolProperty BoostCostVisibility = new BoolProperty();

		private UserRef<SceneObject> _soInProgressRef;

		private Resources _boostCost;
		/// <summary>
		/// Null until Refresh gets a non-null boost price; true when any bought black market item
		/// has a boost with a positive number of seconds.
		/// </summary>
		private bool? _hasBoughtAccelerationBoosts;
		private bool _isBuilding;
		private bool _isFree;

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.EnableOnNormalized();
		}

		protected override void Refresh(UserReadContext user)
		{
			if (CurrentState == null)
			{
				return;
			}

			if (CurrentState.CurrentSceneObjectRef.IsNull)
			{
				throw new Exception("UserRef for sceneObject wasn't set in BuildingConstructionPopup");
			}

			SceneObject soRefDto = CurrentState.CurrentSceneObjectRef.Get(user);
			SceneObject currentLevelSoInProgress = null;
			// For a technology, the fastest researching technology is used whatever the state's
			// object is; for a building, the in-progress building of the same group is used.
			if (soRefDto.IsTechnology)
			{
				currentLevelSoInProgress = user.Buying.GetTheFastestResearchingTecnology();
			}
			else if (soRefDto.IsBuilding)
			{
				currentLevelSoInProgress = user.Sector.GetBuildingOfSameGroupInProgress(soRefDto.Type);
			}

			// With nothing to wait for, the popup logs a warning and closes instead of showing an
			// empty timer.
			if (currentLevelSoInProgress == null || !currentLevelSoInProgress.ConstructionInfo.LeftTime.HasValue)
			{
				UnityEngine.Debug.LogWarning("Tried to open ConstructionAvailabilityContext, but no sceneObject of same group in progress");
				ClosePopup();
				return;
			}

			_soInProgressRef = new UserRef<SceneObject>(user, currentLevelSoInProgress);
			_isBuilding = currentLevelSoInProgress.IsBuilding;
			SetTitleText(currentLevelSoInProgress);

			WorkerInfo worker = GetDisabledWorker(user, soRefDto.Type);
			DisabledWorkerExistance.Set(worker != null);
			if (worker != null)
			{
				WorkerPrice.Set(worker.Price != null ? worker.Price.GoldMoney.ToString() : string.Empty);
			}

			WorkerBuyingAvailable.Set(soRefDto.IsBuilding && worker != null);
			SetRecommendationText(soRefDto, worker != null);

			_boostCost = user.Shop.GetInstantObjectBoostPrice(currentLevelSoInProgress);
			// Without a boost price, Refresh stops here and leaves the boost texts, visibility and
			// bought-boost flag as they were.
			if (_boostCost == null)
			{
				return;
			}

			SetBoostButtonInfo(user, currentLevelSoInProgress);

			_hasBoughtAccelerationBoosts = user.BlackMarket.BoughtItems.Any(item =>
				                                                                {
					                                                                var blackMarketItem = StaticData.Current.BlackMarketData.GetType((int)item.TypeId);
					                                                                return blackMarketItem != null && blackMarketItem.BoostData != null &&
					                                                                       blackMarketItem.BoostData.TimeSeconds > 0;
				                                                                });

			// The cost is shown only when no acceleration boost was bought and its gold, truncated
			// to int, is nonzero; for example, 0.4 gold truncates to 0 and is hidden, while 25 is
			// shown.
			BoostCostVisibility.Set(!_hasBoughtAccelerationBoosts.Value && (int)_boostCost.GoldMoney != 0);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			if (_soInProgressRef.IsNull)
			{
				return;
			}

			SceneObject currentLevelSoInProgress = _soInProgressRef.Get(user);
			SceneObject soRefDto = CurrentState.CurrentSceneObjectRef.Get(user);
			SetBoostButtonInfo(user, currentLevelSoInProgress);

			// The in-progress object is looked up again so the timer follows whichever same-group
			// object is running now.
			if (soRefDto.IsTechnology)
			{
				currentLevelSoInProgress = user.Buying.GetTheFastestResearchingTecnology();
			}
			else if (soRefDto.IsBuilding)
			{
				currentLevelSoInProgress = user.Sector.GetBuildingOfSameGroupInProgress(soRefDto.Type);
			}

			if (currentLevelSoInProgress == null || currentLevelSoInProgress.ConstructionInfo == null ||
			    !currentLevelSoInProgress.ConstructionInfo.LeftTime.HasValue)
			{
				// When nothing is in progress any more, the context is marked dirty instead of
				// showing a time; Refresh closes the popup once it finds no such object.
				MarkAsDirty();
				return;
			}

			string leftTimeString = FormatHelper.GetDateTimeString(currentLevelSoInProgress.ConstructionInfo.LeftTime.Value, DateFormatModes.Full);
			LeftTime.Set(leftTimeString);
		}

		private void SetBoostButtonInfo(UserReadContext user, SceneObject so)
		{
			Resources freeBoostPrice = user.Shop.GetInstantObjectBoostPrice(so);
			if (freeBoostPrice == null || _boostCost == null)
			{
				return;
			}

			// A gold price at or below double.Epsilon counts as free; for example, 0 gives
			// FreeBoost 1 and the free boost text, while 25 gives FreeBoost 0.
			_isFree = freeBoostPrice.GoldMoney <= double.Epsilon;
			FreeBoost.Set(Convert.ToInt32(_isFree));

			// The shown cost comes from _boostCost, set in Refresh, while the free test uses the
			// price just fetched; F0 rounds to a whole number, so 12.6 becomes 13.
			BoostCost.Set(_boostCost.GoldMoney.ToString("F0"));
			BoostText.SetLocalizedValue(!_isFree ? "forms-techInfo-boost" : "forms-techInfo-freeBoost");
		}

		private WorkerInfo GetDisabledWorker(UserReadContext user, SceneObjectType sot)
		{
			// Non-buildings, non-functional buildings and the extractor rig get no worker offer; a
			// building with no BuildingInfo still gets one.
			if (!sot.IsBuilding || (sot.BuildingInfo != null && !sot.BuildingInfo.IsFunctional) || sot.Id == BuildingTypeId.BuildingIdExtractorRig)
			{
				return null;
			}

			return GetWorkerInfo(user);
		}

		protected virtual WorkerInfo GetWorkerInfo(UserReadContext user)
		{
			return user.Workers.Workers.FirstOrDefault(worker => worker.State == WorkerState.Disabled);
		}

		protected virtual void SetTitleText(SceneObject so)
		{
			string localizedTitle = string.Empty;
			if (so.IsBuilding)
			{
				// A built building counts as an upgrade unless it is level 1 with a local storage;
				// for example, a built level 1 building with storage gets the construction title,
				// and a built level 2 building gets the upgrade title.
				localizedTitle = so.IsBuilt && (so.Level != 1 || so.BuildingInfo.LocalStorage == null)
					                 ? "popups-buildingConstruction-ObjectsOfSameGroupInProgress-buildingUpgrade"
					                 : "popups-buildingConstruction-ObjectsOfSameGroupInProgress-buildingConstruction";
			}
			else if (so.IsTechnology)
			{
				// A technology at level 0 gets the construction title and any other level the
				// upgrade title; an object of neither kind gets an empty title key.
				localizedTitle = so.Level != 0
					                 ? "popups-buildingConstruction-ObjectsOfSameGroupInProgress-technologyUpgrade"
					                 : "popups-buildingConstruction-ObjectsOfSameGroupInProgress-technologyConstruction";
			}

			Name.Set(so.Type.Name);
			Title.SetLocalizedValue(localizedTitle);
		}

		protected virtual void SetRecommendationText(SceneObject so, bool hasDisabledWorker)
		{
			string localizedText = string.Empty;
			if (so.IsBuilding)
			{
				localizedText = !hasDisabledWorker
					                ? "popups-buildingConstruction-accelerate"
					                : "popups-buildingConstruction-accelerateOrBuyWorker";
			}
			else if (so.IsTechnology)
			{
				localizedText = "popups-buildingConstruction-accelerateTechnology";
			}

			Reccomendation.Set(Localizer.Instance.Localize(localizedText));
		}

		public virtual void OnBuyWorker()
		{
			ClosePopup();
			ConstructionWorkerHelper.BuyAndUseWorker(false);
		}

		public void OnBoostClick()
		{
			if (_soInProgressRef.IsNull)
			{
				return;
			}

			// Boosts directly when the boost is free or no acceleration boost has been bought;
			// otherwise, the boost form is opened for the in-progress object.
			if (_isFree || (_hasBoughtAccelerationBoosts.HasValue && !_hasBoughtAccelerationBoosts.Value))
			{
				bool decreased = MiniBankHelper.CheckAndOpen(_boostCost);
				// When the check returns false, the popup closes and no boost command is sent.
				if (!decreased)
				{
					ClosePopup();
					return;
				}

				BuyBoostCmd cmd;
				if (_isBuilding)
				{
					cmd = new BuyBuildingBoostCmd(_soInProgressRef);
				}
				else
				{
					cmd = new BuyTechnologyBoostCmd(_soInProgressRef);
				}

				cmd.BlockUi()
				   .IfStarting(c => ClosePopup())
				   .Execute();
			}
			else
			{
				ClosePopup();
				AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_soInProgressRef));
			}
		}

		public class State
		{
			public UserRef<SceneObject> CurrentSceneObjectRef;
		}
	}
}

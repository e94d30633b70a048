/*
 * Drives the upgrade and construction control for a single scene object, exposing bindable
 * visibility, text, cost and progress properties. It works either on an existing object
 * (SetSceneObjectForUpgrade) or on a type and slot still to be built (SetSceneObjectForContruct),
 * and Subscribe resolves whichever was set into _sceneObjectRef. Each Refresh derives _state in
 * RefreshState before RefreshFull reads it, then decides through RefreshObject whether normalized
 * ticks keep RefreshOnNormalized running. The click handlers re-read the user, run
 * CheckConstructionAvailability, which opens the matching dialog on failure, and then issue build,
 * upgrade, repair, cancel or boost commands. The cached flags set during refresh steer these
 * handlers.
 */
using System;
using System.Linq;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls
{
	public class UpgradeObjectContext : RefreshableContext
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public readonly Property<bool> ProgressVisibility = new Property<bool>();
		
		public readonly Property<bool> UpgradeControllVisibility = new Property<bool>();
		
		public readonly Property<bool> CancelVisibility = new Property<bool>();

		public readonly Property<bool> BoostVisability = new Property<bool>();
		
		public readonly Property<bool> FreeBoost = new Property<bool>();

		public readonly StringProperty BoostText = new StringProperty();

		public readonly FloatProperty WorkProgress = new FloatProperty();

		public readonly FloatProperty ConstructionLeftSeconds = new FloatProperty();

		public readonly StringProperty ActionButtonText = new StringProperty();

		public readonly StringProperty BoostCost = new StringProperty();

		public readonly StringProperty DurationText = new StringProperty();

		public readonly BoolProperty ForceBoost = new BoolProperty();

		public readonly BoolProperty IsUpgradable = new BoolProperty();
	
		public readonly BoolProperty IsEnoughRes = new BoolProperty();
		
		public readonly BoolProperty ActionButtonVisibility = new BoolProperty(); 

		public readonly BoolProperty IsUnlocked = new BoolProperty();

		public readonly BoolProperty DurationTextVisibility = new BoolProperty();

		public readonly StringProperty InstantActionButtonText = new StringProperty();

		/// <summary>
		/// Copied from BuildingInfo.Broken in RefreshFull. Refresh uses it to force IsUnlocked, and
		/// the click handlers use it to route to repair.
		/// </summary>
		private bool _isBroken;
		
		/// <summary>
		/// Copied from Type.IsBuilding in RefreshFull. The action, instant, cancel and boost
		/// handlers stop early when it is false.
		/// </summary>
		private bool _isBuilding;

		/// <summary>
		/// Derived only in RefreshState. Idle covers both "not in progress" and "in progress with
		/// no time left". The other three values tell apart which of boost and cancel are offered.
		/// </summary>
		private enum State
		{
			Idle,
			InProgressCancelable,
			InProgressNonCancelable,
			InProgressNonCancelableNonBoostable
		}
		
		private State _state;

		/// <summary>
		/// Empty while a construction by type has not been resolved yet. Subscribe then fills it
		/// with the buying object for _typeToBuild.
		/// </summary>
		private UserRef<SceneObject> _sceneObjectRef;

		private SceneObjectType _typeToBuild;

		/// <summary>
		/// Target slot for a new construction. CallBuyCmd clears it once the buy command succeeds.
		/// </summary>
		private int? _slotId;

		/// <summary>
		/// True when a next level exists and takes nonzero construction seconds. Refresh sets it
		/// after RefreshFull has run, so RefreshFull reads the value from the previous pass.
		/// </summary>
		private bool _notImmidiateConstruction;

		/// <summary>
		/// Last InProgress value seen by RefreshAnimation. Progress and remaining time are pushed
		/// only when InProgress differs from it.
		/// </summary>
		private bool _wereInProgress;

		/// <summary>
		/// Set while a free boost command is running. It blocks cancel and a second boost.
		/// </summary>
		private bool _isBoostProcessInProgress;

		/// <summary>
		/// Instant boost price last computed by RefreshSimple. OnBoostClick uses it on the paid
		/// path.
		/// </summary>
		private Resources _boostCost;

		/// <summary>
		/// Existing object to be replaced by _typeToBuild. When it is set, the action click
		/// upgrades this object into the new type instead of buying.
		/// </summary>
		private UserRef<SceneObject> _currentRobotRef;

		/// <summary>
		/// True only for a new construction with no object to replace. In that case
		/// RefreshOnNormalized switches its own ticks off and cancel is ignored.
		/// </summary>
		private bool _isConstructGoing;
		
		/// <summary>
		/// Raised from the buy command's starting callback with the id of the newly created scene
		/// object.
		/// </summary>
		public event Action<UserReadContext, SceneObject> OnSceneObjectConstructionStarted;
		
		/// <summary>
		/// Clears the construction inputs and resubscribes, so Subscribe reads the given ref
		/// directly. _slotId is left as it is.
		/// </summary>
		public void SetSceneObjectForUpgrade(UserRef<SceneObject> sceneObjectRef)
		{
			_typeToBuild = null;
			_isConstructGoing = false;
			_sceneObjectRef = sceneObjectRef;
			_currentRobotRef.Reset();
			MarkAsDirtyAndResubscribe();
			IsUpgradable.Set(true);
		}

		/// <summary>
		/// Does not mark dirty itself. Leaving _sceneObjectRef empty makes the next Subscribe
		/// resolve a buying object for the type.
		/// </summary>
		public void SetSceneObjectForContruct(SceneObjectType type, int? slotId, UserRef<SceneObject> currentSotRef)
		{
			_sceneObjectRef.Reset();
			_isConstructGoing = currentSotRef.IsNull;
			_slotId = slotId;
			_typeToBuild = type;
			_currentRobotRef = currentSotRef;
		}

		protected override void Subscribe(UserReadContext user)
		{
			SceneObject sceneObject;

			if (_sceneObjectRef.IsNull)
			{
				// With neither a ref nor a type set, nothing is subscribed.
				if (_typeToBuild == null) return;

				// The buying object is stored in the ref so that Refresh and the handlers can
				// resolve it like any other object.
				sceneObject = user.Buying.GetBuyingObject(_typeToBuild);
				_sceneObjectRef.Set(user, sceneObject);
			}
			else
			{
				sceneObject = _sceneObjectRef.Get(user);
			}
			
			Subscriber.Enable(sceneObject.Buyable.OnChanged);
			Subscriber.Enable(user.Sector.OnBuildingsRemoved);
			Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnConstructionStarted);
			Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnTypeChanged);
			// Ticks start enabled here. RefreshObject turns them off again when the object is not
			// in progress.
			Subscriber.EnableOnNormalized(user);
		}

		protected override void Refresh(UserReadContext user)
		{
			var sceneObject = _sceneObjectRef.Get(user);

			// When the ref no longer resolves, all subscriptions are dropped and no property is
			// touched.
			if (sceneObject == null)
			{
				Subscriber.Unsubscribe();
				return;
			}

			// RefreshState must come first because RefreshFull switches on _state.
			RefreshState(user, sceneObject);
			RefreshFull(user, sceneObject);
			RefreshObject(sceneObject);

			_wereInProgress = false;
			// Example: NextLevel 3 whose level info has 0 construction seconds gives false, and
			// NextLevel 0 gives false without a lookup.
			_notImmidiateConstruction = sceneObject.NextLevel > 0 && sceneObject.Type.SaleableInfo.GetLevelInfo(sceneObject.NextLevel).ConstructionSeconds != 0;
			
			RefreshAnimation(sceneObject);

			var isInProgress = sceneObject.BuildingInfo != null && sceneObject.ConstructionInfo.IsInProgress;
			var isUpgrable = sceneObject.NextLevel > 0;
			var isBroken = sceneObject.BuildingInfo != null && sceneObject.BuildingInfo.Broken;
			
			// The control is shown when a further level exists, when work is running, or when the
			// object is broken and not a robot, which allows repair.
			UpgradeControllVisibility.Set(isUpgrable || isInProgress || (isBroken && sceneObject.Type.BuildingInfo.DefensiveKind != DefensiveKind.Robot));

			// Broken objects always count as unlocked, so repair stays reachable.
			if (_isBroken)
			{
				IsUnlocked.Set(true);
				return;
			}
			
			// An empty missing list passes All. Example: missing items that are only
			// BlackMarketPackItem give true, and a single item of any other type gives false.
			IsUnlocked.Set(
				sceneObject.Buyable.MissingObjects == null ||
				(
					sceneObject.Buyable.MissingObjects.All(o => o.RequiredType == RequiredType.BlackMarketPackItem)
				)
			);
		}
		
		protected override void RefreshOnNormalized(UserReadContext user)
		{
			// A new construction gets no per-tick updates. Ticks stay off until the object is
			// switched by SetSceneObjectForUpgrade.
			if (_isConstructGoing)
			{
				Subscriber.DisableOnNormalized();
				return;
			}
			
			var sceneObject = _sceneObjectRef.Get(user);

			RefreshState(user, sceneObject);
			RefreshFull(user, sceneObject);
			
			// Once nothing is starting, running or timed, the method only decides whether ticking
			// should continue.
			if (!(sceneObject.ConstructionInfo.IsStartingProgress || sceneObject.ConstructionInfo.IsInProgress || sceneObject.ConstructionInfo.LeftTime != null))
			{
				RefreshObject(sceneObject);
				return;
			}

			RefreshSimple(sceneObject, user);
			RefreshAnimation(_sceneObjectRef.Get(user));
		}
		
		/// <summary>
		/// Keeps normalized ticks on only while the object reports InProgress.
		/// </summary>
		private void RefreshObject(SceneObject sceneObject)
		{
			if (sceneObject.InProgress)
			{
				Subscriber.EnableOnNormalized();
			}
			else
			{
				Subscriber.DisableOnNormalized();
			}
		}
		
		private void RefreshFull(UserReadContext user, SceneObject sceneObject)
		{
			// Cached for the click handlers, which run outside any refresh.
			_isBroken = sceneObject.BuildingInfo != null && sceneObject.BuildingInfo.Broken;
			_isBuilding = sceneObject.Type.IsBuilding;
			
			// Idle leaves boost and cancel visibility at their previous values. RefreshAnimation
			// later overwrites ProgressVisibility in the same pass.
			switch (_state)
			{
				case State.Idle:
					ProgressVisibility.Set(false);
					break;
				case State.InProgressCancelable:
					ProgressVisibility.Set(_notImmidiateConstruction);
					BoostVisability.Set(true);
					CancelVisibility.Set(true);
					break;
				case State.InProgressNonCancelable:
					ProgressVisibility.Set(_notImmidiateConstruction);
					BoostVisability.Set(true);
					CancelVisibility.Set(false);
					break;
				case State.InProgressNonCancelableNonBoostable:
					ProgressVisibility.Set(_notImmidiateConstruction || _isBroken);
					BoostVisability.Set(false);
					CancelVisibility.Set(false);
					break;
			}

			// The action button is hidden while progress shows or construction runs. Otherwise
			// robots show it only for the extractor rig or when not yet built.
			var state = ProgressVisibility.Value || sceneObject.ConstructionInfo.IsInProgress;
			ActionButtonVisibility.Set(!state && 
				(sceneObject.Type.BuildingInfo.DefensiveKind != DefensiveKind.Robot
			        || sceneObject.TypeId == BuildingTypeId.BuildingIdExtractorRig
					|| !sceneObject.IsBuilt
				));

			var hasEnough = user.Construction.CheckLocalStorage(sceneObject);
			
			if (_state == State.Idle)
			{
				if (_isBroken)
				{
					ActionButtonText.SetLocalizedValue("forms-buildingInfo-upgradeControl-repair");
				}
				else if ((sceneObject.Level != 0 && !hasEnough) || (sceneObject.Level > 1 && hasEnough) || sceneObject.TypeId == BuildingTypeId.BuildingIdCommandCenter)
				{
					ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-upgrade");
					InstantActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-instantUpgrade");
				}
				else if (sceneObject.Type.IsTechnology)
				{
					ActionButtonText.SetLocalizedValue("forms-buildingInfo-upgradeControl-research");
				}
				else if (!_currentRobotRef.IsNull)
				{
					ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-replace");
				}
				else if (sceneObject.TypeId == BuildingTypeId.BuildingIdExtractorRig)
				{
					ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-build");
					InstantActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-instantBuild");
				}
				else if (sceneObject.Type.BuildingInfo.DefensiveKind == DefensiveKind.Robot)
				{
					ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-hire");
				}
				 else
				{
					ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-build");
					InstantActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-instantBuild");
				}
			}
			else
			{
				// Non-idle states show duration and boost instead of an action label.
				RefreshSimple(sceneObject, user);
			}
		}
		
		private void RefreshSimple(SceneObject sceneObject, UserReadContext user)
		{
			if (_state != State.Idle)
			{
				if(sceneObject.ConstructionInfo.IsStartingProgress)
				{
					DurationText.SetLocalizedValue("forms-buildingInfo-upgradeControl-buildingWasStarted");
				}
				
				var constructionLeftTime = sceneObject.ConstructionInfo.LeftTime;
				
				// The text is hidden when no time is left or it is within one second of zero on
				// either side. For example, -0.5 s is hidden and 75 s is shown.
				var showDurationText = constructionLeftTime != null && Math.Abs(constructionLeftTime.Value.TotalSeconds) > 1;
				DurationTextVisibility.Set(showDurationText);
				
				if (!showDurationText) return;
				
				DurationText.Set(FormatHelper.GetDateTimeString(constructionLeftTime.Value));

				// Non-boostable states show the duration but skip the price lookup.
				if (_state == State.InProgressNonCancelableNonBoostable) return;

				_boostCost = user.Shop.GetInstantObjectBoostPrice(sceneObject);
				
				// Without a price, the previous boost properties stay as they were.
				if (_boostCost == null) return;
				
				// The cast truncates, so any gold price below 1 counts as free.
				FreeBoost.Set((int) _boostCost.GoldMoney == 0);
				BoostCost.Set(_boostCost.GoldMoney.ToString("F0"));
				BoostText.Set(FreeBoost ? "forms-techInfo-freeBoost".Localize() : "forms-techInfo-boost".Localize());
				
				// ForceBoost is set when the user owns no time-boost items and the boost is not
				// free. OnBoostClick then goes straight to a paid confirmation instead of the
				// boost form.
				ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems) && !FreeBoost.Value);
				
				IsEnoughRes.Set(true);
			}
		}
		
		private void RefreshState(UserReadContext user, SceneObject sceneObject)
		{
			// Defensive objects count as in progress even when the next level is instant. Other
			// objects count only when the next level takes time.
			var inProgress =
				sceneObject.ConstructionInfo != null &&
				(sceneObject.ConstructionInfo.IsStartingProgress || sceneObject.ConstructionInfo.IsInProgress) &&
				(sceneObject.Type.BuildingInfo.IsDefensive || !IsObjectConstructionInstant(sceneObject));

			// Broken only matters while work is in progress.
			var isBroken = inProgress && sceneObject.IsBuilding && sceneObject.BuildingInfo.Broken;
			// Despite its name, this is true for non-buildings and for buildings whose type does
			// not forbid cancelling.
			var cancelIsNotAllowed = !sceneObject.Type.IsBuilding || !sceneObject.Type.BuildingInfo.CancelIsNotAllowed;

			var hasTimeLeft = sceneObject.ConstructionInfo != null &&
			                  sceneObject.ConstructionInfo.LeftTime != null &&
			                  sceneObject.ConstructionInfo.LeftTime.Value.TotalSeconds > double.Epsilon;

			var cancelable = false;
			if (!isBroken && cancelIsNotAllowed)
			{
				// Only whether a cancel time exists is used, not its value.
				var cancelTimeLeft = user.Shop.GetCancelTimeLeftSeconds(sceneObject);
				cancelable = inProgress && cancelTimeLeft != null && hasTimeLeft;
			}

			// Non-buildings are boostable unless broken. Buildings also need the boost allowed and
			// strictly positive time left.
			var boostable =
				!sceneObject.Type.IsBuilding ||
				(sceneObject.Type.IsBuilding && !sceneObject.Type.BuildingInfo.BoostIsNotAllowed && hasTimeLeft);

			boostable = boostable && !isBroken;
			
			var state = State.Idle;

			// Example: in progress, 30 s left, boostable, no cancel time gives
			// InProgressNonCancelable. In progress with 0 s left stays Idle.
			if (inProgress)
			{
				if (hasTimeLeft)
				{
					state = boostable ? 
						(
							cancelable ? 
								State.InProgressCancelable :
								State.InProgressNonCancelable
						) : 
						State.InProgressNonCancelableNonBoostable;
				}

			}

			if (_state != state)
			{
				Log.Info("New State = " + state);
			}
			
			_state = state;
		}
		
		/// <summary>
		/// The user is read only for the guard, and that read scope closes before any command or
		/// popup runs.
		/// </summary>
		private void OnActionClick()
		{
			if (_sceneObjectRef.IsNull) return;
			
			using (var user = AppModel.ReadUser())
			{
				var currentSo = _sceneObjectRef.Get(user);
				if (currentSo == null || currentSo.ConstructionInfo.IsInProgress) return;
			}
			
			// Repair skips the availability checks entirely.
			if (_isBroken)
			{
				new RepairBuildingCmd(_sceneObjectRef).Execute();
				return;
			}
			
			if (!CheckConstructionAvailability(_sceneObjectRef, _slotId, _currentRobotRef)) return;
			
			// Non-buildings stop after the availability check.
			if (!_isBuilding) return;
			
			if (_isConstructGoing)
			{
				if (_typeToBuild == null || _slotId == null)
				{
					throw new InvalidOperationException("Cannot construct building: missing arguments");
				}
				
	   			CallBuyCmd(false);
			}
			else
			{
				var soRef = _sceneObjectRef;
				int? typeId = null;
				// Replacement upgrades the existing robot into the chosen type instead of buying a
				// new object.
				if (!_currentRobotRef.IsNull)
				{
					soRef = _currentRobotRef;
					typeId = _typeToBuild.Id;
				}

				if (typeId == null)
				{
					// Buyable status is re-read here. When the object cannot be bought, the
					// availability popup explains why.
					if (CanUpgradeBuilding(soRef))
					{
						new UpgradeBuildingCmd(soRef).IfOk(
							cmd =>
							{
								CallConstructionWorkerPopup();
							}
						).Execute();
					}
				    else
				    {
					    AppViewModel.Popups.Open(PopupType.ConstructionAvailabilityPopup,
						    new ConstructionAvailabilityContext.State()
						    {
							    CurrentSceneObjectRef = soRef,
						    });
				    }
				}
				else
				{
					new UpgradeRobotCmd(soRef, typeId.Value).IfOk(
						cmd =>
						{
							// Opens the info form for the replaced robot and removes the form
							// below it from the stack.
							AppViewModel.Forms.Open(FormType.BuildingInfoForm,
								new BuildingInfoContext.State(soRef));

							AppViewModel.Forms.RemovePrevious();
						}).Execute();
				}
			}
		}
		
		private void OnInstantClick()
		{
			if (_sceneObjectRef.IsNull) return;
			
			using (var user = AppModel.ReadUser())
			{
				var currentSo = _sceneObjectRef.Get(user);
				if (currentSo == null || currentSo.ConstructionInfo.IsInProgress) return;
			}
			
			if (!CheckConstructionAvailability(_sceneObjectRef, _slotId, _currentRobotRef, true)) return;
			
			// Instant purchase is not offered for repair, for non-buildings or for robot
			// replacement.
			if (_isBroken || !_isBuilding || !_currentRobotRef.IsNull) return;
			
			var soRef = _sceneObjectRef;
			Resources resources;
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				var currentSo = soRef.Get(user);
				resources = user.Shop.GetInstantPrice(
					currentSo.Type,
					currentSo.NextLevel
				);
			}
			
			// The callback runs only on confirmation and re-checks the instant buying status at
			// that moment.
			AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, 
                PurchaseConfirmationContext.State.MakePurchaseConfirmation(resources,
	                () => {
		                if (_isConstructGoing)
		                {
			                if (_typeToBuild == null || _slotId == null)
			                {
				                throw new InvalidOperationException("Cannot construct building: missing arguments");
			                }

			                CallBuyCmd(true);
		                }
		                else if (CanUpgradeBuilding(soRef, true))
		                {
			                new UpgradeBuildingCmd(soRef, true).Execute();
		                }
		                else
		                {
			                AppViewModel.Popups.Open(PopupType.ConstructionAvailabilityPopup,
				                new ConstructionAvailabilityContext.State()
				                {
					                CurrentSceneObjectRef = soRef,
				                });
		                }
	                }));
		}

		/// <summary>
		/// Acts only for a command center at level 2 with fewer than 4 construction workers. It
		/// shows the popup for the first first-deposit quest state that has a deadline and a bonus
		/// granting workers, and break stops after that one.
		/// </summary>
		private void CallConstructionWorkerPopup()
		{
			using (var user = AppModel.ReadUser())
			{
				var currentBuilding = _sceneObjectRef.Get(user);
				var isResearchLaboratoryBuilding = currentBuilding.IsBuilding && currentBuilding.TypeId == BuildingTypeId.BuildingIdCommandCenter && currentBuilding.Level == 2;

				if (!isResearchLaboratoryBuilding) return;
				
				if (user.ConstructionData.ConstructionWorkersCount >= 4) return;

				foreach (var state in user.Quests.GetFirstDepositStates())
				{
					var currentQuest = user.Quests[state.QuestId];

					var questManager = user.Quests;
					var questBonus = questManager.GetBonuses(currentQuest, state);

					if (questBonus != null &&
					    state.TimeDeadline != null &&
					    questBonus.ConstructionWorkers > 0
					)
					{
						AppViewModel.Alerts.Open(PopupType.ConstructionWorkerPopup, new ConstructionWorkerPopupContext.State()
						{
							TimeDeadLine = state.TimeDeadline.Value,
							AggressivePackState = new UserRef<QuestState>(user, state)
						});
						break;
					}
				}
			}
		}

		/// <summary>
		/// Does nothing without a slot. The starting callback moves the control onto the newly
		/// created object, which clears _typeToBuild and _isConstructGoing, before the command
		/// finishes.
		/// </summary>
		private void CallBuyCmd(bool instant)
		{
			if (_slotId == null) return;
			
			var cmd = new BuyBuildingCmd(_typeToBuild, _slotId.Value, instant);
			cmd.IfStarting(c =>
			{
				var buyBuildingCmd = (BuyBuildingCmd)c;

				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					var soId = buyBuildingCmd.Request.Value.SceneObject;
					SetSceneObjectForUpgrade(new UserRef<SceneObject>(user, soId));;
					
					if (OnSceneObjectConstructionStarted != null)
					{
						OnSceneObjectConstructionStarted(user, soId);
					}
				}
			})
			.IfOk(
				c => _slotId = null
			)
			.Execute();
		}
		
		public void OnCancelClick()
		{
			if (_isConstructGoing || !_isBuilding || _isBoostProcessInProgress) return;
			
			var cmd = new CancelBuyCmd(
					_sceneObjectRef
				);

			cmd.IfOk(
				def =>
				{
					using (var user = AppModel.ReadUserOrUseCurrent())
					{
						var currentSo = _sceneObjectRef.Get(user);
						// Level 0 means the object was never built, so the control reverts to
						// construct mode at the same slot. The form closes either way.
						if (currentSo.ConstructionInfo.Level == 0)
						{
							SetSceneObjectForContruct(currentSo.Type, currentSo.GraphicsInfo.SlotId, _currentRobotRef);
						}	
					}
					
					AppViewModel.Forms.Close();
				}
			).Execute();
		}

		/// <summary>
		/// There are three routes: a free boost runs at once, a forced paid boost asks for
		/// confirmation, and otherwise the boost form lets the user pick items.
		/// </summary>
		public void OnBoostClick()
		{
			if (!_isBuilding || _isBoostProcessInProgress) return;

			if (FreeBoost)
			{
				// A cancel or error marks the context dirty so the displayed state is recomputed.
				new BuyBuildingBoostCmd(_sceneObjectRef)
					.IfCancelledOrError(cmd => MarkAsDirty())
					.IfStarting(cmd => _isBoostProcessInProgress = true)
					.IfFinished(c => _isBoostProcessInProgress = false)
					.Execute();
			}
			else if (ForceBoost.Value)
			{
				// When the check fails, the click ends with no confirmation popup.
				if (!MiniBankHelper.CheckAndOpen(_boostCost)) return;

				AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, 
					PurchaseConfirmationContext.State.MakePurchaseConfirmation(_boostCost,
						new BuyBuildingBoostCmd(_sceneObjectRef).Execute));
			}
			else
			{
				AppViewModel.Forms.Open(FormType.BoostForm, 
					new BoostContext.State(_sceneObjectRef));
			}
		}
		
		/// <summary>
		/// Returns false when the object no longer resolves or its normal or instant status is
		/// anything but CanBeBought.
		/// </summary>
		private static bool CanUpgradeBuilding(UserRef<SceneObject> sceneObjectRef, bool instant = false)
		{
			using (var user = AppModel.ReadUser())
			{
				var currentSo = sceneObjectRef.Get(user);
				
				if (currentSo == null)
				{
					return false;
				}

				var buyableStatus = instant
					? currentSo.Buyable.StatusForInstantBuying
					: currentSo.Buyable.Status;

				if (buyableStatus != BuyableStatus.CanBeBought)
				{
					return false;
				}
			}

			return true;
		}
		
		/// <summary>
		/// Returns false for a negative NextLevel or for missing level info, so such objects are
		/// treated as timed.
		/// </summary>
		private static bool IsObjectConstructionInstant(SceneObject so)
		{
			if (so.NextLevel < 0) return false;

			var currentLevelInfo = so.Type.SaleableInfo.GetLevelInfo(so.NextLevel);

			return currentLevelInfo != null && currentLevelInfo.ConstructionSeconds == 0;
		}

		/// <summary>
		/// Progress shows only while in progress, in a non-idle state, and either timed or broken.
		/// Values are pushed on transitions only, with percent scaled to 0..1, so 50 becomes 0.5.
		/// </summary>
		private void RefreshAnimation(SceneObject sceneObject)
		{
			ProgressVisibility.Set(sceneObject.InProgress && (_notImmidiateConstruction || _isBroken) && _state != State.Idle);

			if (_wereInProgress == sceneObject.InProgress) return;
			
			var progress =  sceneObject.ConstructionInfo.Progress;
			if (progress != null) WorkProgress.Set(progress.Value / 100f);

			var leftTime =  sceneObject.ConstructionInfo.LeftTime;
			if (leftTime != null) ConstructionLeftSeconds.Set((float)leftTime.Value.TotalSeconds);
			
			_wereInProgress = sceneObject.InProgress;
		}
		
		/// <summary>
		/// Returns true when the action may go ahead. Otherwise it opens the fitting dialog or the
		/// mini bank and returns false. Values are collected inside the read scope and the UI opens
		/// after it closes.
		/// </summary>
		private static bool CheckConstructionAvailability(UserRef<SceneObject> soRef, int? slotId, UserRef<SceneObject> upgradingRobot, bool isInstant = false)
		{
			int missingBlocks;
			BuyableStatus status;
			bool isTechnology;
			Resources missingResources;
			int currentLevel;
			bool slotIsFull;

			var missingObjectAmountToBuy = 0;
			BlackMarketPackType? blackMarketPackType = null;

			Resources priceDiff = null;

			using (var user = AppModel.ReadUser())
			{
				var currentSo = soRef.Get(user);
				
				slotIsFull = slotId != null && user.Sector.GetBuildingOnSlot(slotId.Value) != null;

				if (!upgradingRobot.IsNull)
				{
					if (slotIsFull)
					{
						var robot = upgradingRobot.Get(user);

						var robotPrice = user.Shop.GetPrice(currentSo.Type, 1);
						var robotToUpgradePrice = user.Shop.GetPrice(robot.Type, 1);

						// The gold shortfall for a replacement is computed as new price minus old
						// robot price minus owned resources. Example: 500 - 200 - 100 gives 200
						// gold, which opens the mini bank.
						priceDiff =
							Resources.Substract(
								Resources.Substract(robotPrice, robotToUpgradePrice),
								user.Resources.Raw
							);
					}
				}

				missingBlocks = currentSo.Buyable.MissingConstructionBlocks;
				status = isInstant ? currentSo.Buyable.StatusForInstantBuying : currentSo.Buyable.Status;
				isTechnology = currentSo.IsTechnology;
				missingResources = isInstant ? currentSo.Buyable.MissingResourceForInstantBuying : currentSo.Buyable.MissingResources;
				currentLevel = currentSo.Level;

				if (currentSo.Buyable.MissingObjects != null)
				{
					var missingObject = currentSo.Buyable.MissingObjects.FirstOrDefault(o => o.RequiredType == RequiredType.BlackMarketPackItem);
					if (missingObject != null)
					{
						// Example: a pack needs 3 items and 1 is owned, so 2 are to buy.
						missingObjectAmountToBuy = missingObject.Count - user.BlackMarket.GetPackItemsCount((BlackMarketPackType)missingObject.TypeId);
						blackMarketPackType = (BlackMarketPackType) missingObject.TypeId;
					}
				}
			}

			// A robot replacement on a full slot is decided on price alone, skipping every status
			// check.
			if (priceDiff != null)
			{
				var priceDiffGoldMoney = priceDiff.GoldMoney;
				if (priceDiffGoldMoney > 0.0)
				{
					MiniBankHelper.Open(Resources.FromGoldMoney(priceDiffGoldMoney), BlackMarketPackType.UpgradeBuilding);
					return false;
				}

				// have enough resources
				return true;
			}

			switch (status)
			{
				case BuyableStatus.RequiredObjectsMissing:

					if (blackMarketPackType == null)
					{
						AppViewModel.Dialogs.OpenMessageBox(
							"controls-upgradeObjectControll-warning-MissingRequiredObject".Localize(),
							DialogResult.Ok, true);
					}
					else
					{
						var descriptionText = "forms-formRequirement_buildingUpgrade_description".Localize();
						// Technology packs get the technology description with a pack header.
						// UpgradeTechnology2 uses the higher-level header instead.
						if (blackMarketPackType != BlackMarketPackType.UpgradeBuilding)
						{
							var packHeaderText = "forms-blackMarketItems_technologyUpgradeHeader";
							if (blackMarketPackType == BlackMarketPackType.UpgradeTechnology2)
							{
								packHeaderText = "forms-blackMarketItems_technologyHigherLevelUpgradeHeader";
							}
							
							descriptionText = "forms-formRequirement_technologyUpgrade_description".Localize(packHeaderText.Localize());
						}
						
						AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup,
							PurchaseConfirmationContext.State.MakeMissingResources(new Resources(), blackMarketPackType.Value, missingObjectAmountToBuy)
								.ApplyText(descriptionText));
					}

					break;
				case BuyableStatus.ObjectsOfSameGroupInProgress:
					AppViewModel.Popups.Open(PopupType.ConstructionAvailabilityPopup, new ConstructionAvailabilityContext.State()
					{
						CurrentSceneObjectRef = soRef,
					});
					break;
				case BuyableStatus.LowUserLevel:
					AppViewModel.Dialogs.OpenMessageBox(
						"controls-upgradeObjectControll-warning-LowUserLevel".Localize(),
						DialogResult.Ok, true);
					break;
				case BuyableStatus.ObjectsLimitReached:
					AppViewModel.Dialogs.OpenMessageBox(
						isTechnology
							? "controls-upgradeObjectControll-warning-TechnologyHasAlreadyBeenResearched".Localize()
							: "controls-upgradeObjectControll-warning-ObjectsLimitReached".Localize(),
						DialogResult.Ok, true);
					break;
				case BuyableStatus.ExistingObjectsOfSameTypeShouldHaveMaxLevel:
					AppViewModel.Dialogs.OpenMessageBox(
						"controls-upgradeObjectControll-warning-ExistingObjectsOfSameTypeShouldHaveMaxLevel".Localize(),
						DialogResult.Ok, true);
					break;
				case BuyableStatus.NotEnoughResources:
					var resources = missingResources ?? new Resources();
					var missingBlockCount = missingBlocks;
					MiniBankHelper.Open(resources, BlackMarketPackType.UpgradeBuilding, missingBlackMarketItemCount: missingBlockCount);
					break;
				default:
					// This covers CanBeBought and any unlisted status. Existing objects pass,
					// while new ones need a chosen slot that is free unless a robot is being
					// replaced.
					if (currentLevel != 0) return true;
					
					if (slotId == null)
					{
						AppViewModel.Dialogs.OpenMessageBox(
							"controls-upgradeObjectControll-warning-SlotWasnNotChosen".Localize(),
							DialogResult.Ok, true);
						return false;
					}

					if (slotIsFull && upgradingRobot.IsNull)
					{
						AppViewModel.Dialogs.OpenMessageBox(
							"controls-upgradeObjectControll-warning-SlotIsNotFree".Localize(),
							DialogResult.Ok, true);
						return false;
					}

					return true;
			}

			// Every listed failure status breaks out of the switch to this false.
			return false;
		}
	}
}

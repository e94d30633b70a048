/*
 * Backs the boost form, which speeds up or finishes one timed process: a building, technology,
 * inventory item, troops order, troops queue, daily quest, skill, or a returning unit. The nested
 * State holds references to that one target, works out the boost type from them and builds a
 * shared ConstructionViewModelInfo for timing. Subscribe calls Set, which fills the flags, the
 * owned boost item list, the time labels and the gold price; Refresh checks that the target is
 * still in progress and resets the progress bar values. OnBoost checks the price and then either
 * buys at once or opens a confirmation popup, and both paths end in IfEnough, which sends the buy
 * command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Common;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Forms.Boost {
	/// <summary>
	/// Form context whose State names the boosted target; every derived value is recomputed from
	/// CurrentState and a UserReadContext on each pass.
	/// </summary>
	public class BoostContext : Assets.ViewModel.Base.Common.Contextes.FormContext<BoostContext.State> {

		/// <summary>
		/// Sends the purchase command for the current target; reached from OnBoost directly when
		/// the boost is free, or as the confirmation popup's callback otherwise.
		/// </summary>
		private void IfEnough() {
			System.Nullable<Assets.Model.Base.Gameplay.Common.BoostTypeId> boostType = null;

			// The boost type is read inside a short-lived read context that is disposed before any
			// command is built or executed.
			using (Assets.Model.Base.Gameplay.UserReadContext user = Assets.Model.Base.AppModel.ReadUser()) {

				boostType = CurrentState.GetBoostType(user);
			} // end of using Assets.Model.Base.Gameplay.UserReadContext

			// A null boost type means the target is a unit, so the else branch returns it
			// instantly instead of buying a typed boost.
			if (boostType.HasValue) {
				Assets.Model.Base.Gameplay.Shop.Commands.BuyBoostCmd cmd = null;

				// While a command with animation runs, HideButton is true, so the boost button
				// cannot be pressed twice.
				bool showAnim = true;

				// Each case builds the command from the reference that State holds for that kind
				// of target; a boost type not listed leaves cmd null, and nothing is sent.
				switch (boostType.GetValueOrDefault()) {
				case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantTechnology: {
					cmd = new Assets.Model.Base.Gameplay.Shop.Commands.BuyTechnologyBoostCmd(CurrentState.SoRef);
					break;
				}

				case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantBuilding: {
					cmd = new Assets.Model.Base.Gameplay.Shop.Commands.BuyBuildingBoostCmd(CurrentState.SoRef);
					break;
				}

				case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantInventoryItem: {
					cmd = new Assets.Model.Base.Gameplay.Shop.Commands.BuyInventoryBoostCmd(CurrentState.SoRef);
					break;
				}

				case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantTroopsOrder: {
					cmd = new Assets.Model.Base.Gameplay.Shop.Commands.BuyTroopsOrderBoostCmd(CurrentState.OrderRef);
					break;
				}

				// With no troops group id there is nothing to speed up, cmd stays null and the
				// call does nothing.
				case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantTroopsQueue: {
					if (CurrentState.TroopsGroupId != null) {
						cmd = new Assets.Model.Base.Gameplay.Shop.Commands.BuyTroopsQueueBoostCmd(CurrentState.TroopsGroupId.Value);
					}

					break;
				}

				case Assets.Model.Base.Gameplay.Common.BoostTypeId.DailyQuest: {
					cmd = new Assets.Model.Base.Gameplay.Shop.Commands.BuyDailyBoostCmd(CurrentState.QuestStateRef);
					break;
				}

				// Skill boosts skip the HideButton start and finish callbacks, so the button stays
				// visible while the command runs.
				case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantSkill: {
					cmd = new Assets.Model.Base.Gameplay.Shop.Commands.BuySkillBoostCmd(CurrentState.SkillRef);
					showAnim = false;
					break;
				}
				} // end of switch

				if (cmd != null) {
					if (showAnim) {
						cmd.IfStarting((Assets.Model.Base.Network.GameServer.IGameCmd gameCmd) => {
							HideButton.Set(true);
						}).IfFinished((Assets.Model.Base.Network.GameServer.IGameCmd gameCmd) => {
							HideButton.Set(false);
						});
					}

					cmd.Execute();
				}
			} else if (!CurrentState.UnitsRef.IsNull) {
				var cmd = new Assets.Model.Base.Gameplay.Units.UnitReturnInstantlyCmd(CurrentState.UnitsRef);

				cmd.IfStarting((Assets.Model.Base.Network.GameServer.IGameCmd gameCmd) => {
					HideButton.Set(true);
				}).IfFinished((Assets.Model.Base.Network.GameServer.IGameCmd gameCmd) => {
					HideButton.Set(false);
				}).Execute();
			}
		} // end of method BoostContext.IfEnough

		/// <summary>
		/// Only the header text is set here; all data-driven fields are filled by Set, called from
		/// Subscribe.
		/// </summary>
		protected override void Initialize(Assets.Model.Base.Gameplay.UserReadContext user) {
			TitleText.SetLocalizedValue("forms-boost-header");
		} // end of method BoostContext.Initialize

		/// <summary>
		/// Records whether the unit was moving back or forward when Set last ran; it keeps its
		/// previous value (None at first) if both or neither movement state is present.
		/// </summary>
		private MovingTroopsState _movingTroopsStateOnInit;

		/// <summary>
		/// Price computed by SetBoostData; it stays null until the first SetBoostData call, and
		/// OnBoost does nothing while it is null.
		/// </summary>
		private Assets.Model.Base.Gameplay.Common.Resources _boostCost;

		/// <summary>
		/// True when the tracked unit is moving forward; Refresh and each item's finish callback
		/// copy it into HideButton, so the button stays hidden for forward-moving units.
		/// </summary>
		private bool _unitStateForvard;

		/// <summary>
		/// Set must run before the event subscriptions so the form has data at once; the predicates
		/// then pass only events about this form's own target.
		/// </summary>
		protected override void Subscribe(Assets.Model.Base.Gameplay.UserReadContext user) {
			Subscriber.EnableOnNormalized(user);

			Set(user);

			Subscriber.Enable(user.Troops.OnTroopsChanged);

			// A troops order event counts only when it is the tracked order, or, for a queue
			// boost, when the order's type belongs to the tracked troops group.
			Subscriber.Enable(user.Troops.Factory.OnTroopsOrderChanged, (o) => {
					Assets.Model.Base.Gameplay.Troops.TroopsOrder order = CurrentState.OrderRef.Get(user);

					if ((order != null) && (CurrentState.GetBoostType(user) == Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantTroopsOrder) && (o.Id == order.Id)) {
						return true;
					}

					if ((CurrentState.TroopsGroupId != null) && (CurrentState.GetBoostType(user) == Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantTroopsQueue)) {
						return Assets.Model.Base.Gameplay.Static.StaticData.GetObjectType(o.TypeId).TroopsInfo.GroupId == CurrentState.TroopsGroupId;
					}

					return false;
				});

			// Technology and building events are matched by reference identity against the tracked
			// scene object.
			Subscriber.Enable(user.Technologies.OnChanged, (o) => {
					Assets.Model.Base.Gameplay.Common.SceneObjects.SceneObject so = CurrentState.GetSceneObject(user);

					return ((so != null) && ReferenceEquals(o, so));
				});

			Subscriber.Enable(user.Sector.OnBuildingFinished, (o) => {
					Assets.Model.Base.Gameplay.Common.SceneObjects.SceneObject so = CurrentState.GetSceneObject(user);

					return ((so != null) && ReferenceEquals(o, so));
				});

			Subscriber.Enable(user.BlackMarket.ItemsChanged);

			Subscriber.Enable(user.Inventory.OnInventoryChanged);

			Subscriber.Enable(user.Skills.OnChanged, (o) => {
					Assets.Model.Base.Gameplay.Skills.Skill skill = CurrentState.GetSkill(user);

					return ((skill != null) && ReferenceEquals(o, skill));
				});

			// The quest state is looked up once here, so later events are compared against this
			// captured instance.
			var questState = CurrentState.QuestStateRef.Get(user);

			Subscriber.Enable(user.Quests.QuestStateChanged, (state) => {
					return (questState != null) && ReferenceEquals(state, questState);
				});
		} // end of method BoostContext.Subscribe

		public readonly Assets.ViewModel.Base.Common.Contextes.Core.FloatProperty StartValue = new Assets.ViewModel.Base.Common.Contextes.Core.FloatProperty();

		public readonly Assets.ViewModel.Base.Common.Contextes.Core.FloatProperty LeftTime = new Assets.ViewModel.Base.Common.Contextes.Core.FloatProperty();

		public readonly Assets.ViewModel.Base.Common.Contextes.Core.StringProperty DevelopTime = new Assets.ViewModel.Base.Common.Contextes.Core.StringProperty();

		public readonly Assets.ViewModel.Base.Common.Contextes.Core.BoolProperty ShowDuration = new Assets.ViewModel.Base.Common.Contextes.Core.BoolProperty();

		public readonly Assets.ViewModel.Base.Common.Contextes.Core.StringProperty FreeBoostLeftTime = new Assets.ViewModel.Base.Common.Contextes.Core.StringProperty();

		public readonly Assets.ViewModel.Base.Common.Contextes.Core.StringProperty BoostCost = new Assets.ViewModel.Base.Common.Contextes.Core.StringProperty();

		public readonly Assets.ViewModel.Base.Common.Contextes.Core.BoolProperty FreeBoost = new Assets.ViewModel.Base.Common.Contextes.Core.BoolProperty();

		/// <summary>
		/// Bound to button visibility; set true while a command or item boost is starting and reset
		/// on finish or refresh.
		/// </summary>
		public readonly Assets.ViewModel.Base.Common.Contextes.Core.BoolProperty HideButton = new Assets.ViewModel.Base.Common.Contextes.Core.BoolProperty();

		public readonly Assets.ViewModel.Base.Common.Contextes.Core.StringProperty TotalTrainingTime = new Assets.ViewModel.Base.Common.Contextes.Core.StringProperty();

		public readonly Assets.ViewModel.Base.Common.Contextes.Core.StringProperty UnitTypeName = new Assets.ViewModel.Base.Common.Contextes.Core.StringProperty();

		public readonly Assets.ViewModel.Base.Common.Contextes.Core.StringProperty UnitsCount = new Assets.ViewModel.Base.Common.Contextes.Core.StringProperty();

		public readonly Assets.ViewModel.Base.Common.Contextes.Core.BoolProperty IsQueue = new Assets.ViewModel.Base.Common.Contextes.Core.BoolProperty();

		public readonly Assets.ViewModel.Base.Common.Contextes.Core.BoolProperty IsOrder = new Assets.ViewModel.Base.Common.Contextes.Core.BoolProperty();

		/// <summary>
		/// True for building, technology and inventory boosts until SetBoostData finds the price is
		/// free, then cleared.
		/// </summary>
		public readonly Assets.ViewModel.Base.Common.Contextes.Core.BoolProperty FreeBoostComing = new Assets.ViewModel.Base.Common.Contextes.Core.BoolProperty();

		/// <summary>
		/// Owned boost items that fit the current target, sorted by FillBoostList.
		/// </summary>
		public readonly Assets.ViewModel.Base.Common.Contextes.Core.Collection<BoostItemContext> Boosts = new Assets.ViewModel.Base.Common.Contextes.Core.Collection<BoostItemContext>();

		/// <summary>
		/// Rebuilds all displayed data; GetBoostType runs first because it also sets
		/// MovingTroopsForvardFlag, which FillBoostList reads for unit targets.
		/// </summary>
		public BoostContext Set(Assets.Model.Base.Gameplay.UserReadContext user) {
			System.Nullable<Assets.Model.Base.Gameplay.Common.BoostTypeId> boostType = CurrentState.GetBoostType(user);

			// Unit movement direction is recorded before the item list is built, since
			// FillBoostList and the item states use it.
			if (!CurrentState.UnitsRef.IsNull) {
				Assets.Model.Base.Gameplay.Units.Unit unit = CurrentState.UnitsRef.Get(user);

				if ((unit.StateMovingBack != null) && (unit.StateMovingForward == null)) {
					_movingTroopsStateOnInit = MovingTroopsState.Back;
				} else if ((unit.StateMovingBack == null) && (unit.StateMovingForward != null)) {
					_movingTroopsStateOnInit = MovingTroopsState.Forvard;
				}
			}

			IsOrder.Set(false);

			IsQueue.Set(false);

			FreeBoostComing.Set(false);

			// The three kind flags are cleared first, so at most one of FreeBoostComing, IsOrder
			// and IsQueue is true after this block.
			if ((boostType == Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantBuilding) || (boostType == Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantTechnology) || 
				((boostType == Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantInventoryItem) )) {
				FreeBoostComing.Set(true);
			} else if (boostType == Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantTroopsOrder) {
				IsOrder.Set(true);

				var order = CurrentState.OrderRef.Get(user);

				var type = Assets.Model.Base.Gameplay.Static.StaticData.GetObjectType(order.TypeId);

				UnitTypeName.Set(type.Name);
			} else if (boostType == Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantTroopsQueue) {
				IsQueue.Set(true);
			}

			// Order matters: the list, the time labels and then the price are filled before
			// MarkAsDirty signals the change.
			FillBoostList(user, boostType);

			SetProgressTime(user);

			SetBoostData(user);

			MarkAsDirty();

			return this;
		} // end of method BoostContext.Set

		/// <summary>
		/// Gathers the user's own send-troops and construction boost items from the black market
		/// provider and wraps each one in a BoostItemContext.
		/// </summary>
		private void FillBoostList(Assets.Model.Base.Gameplay.UserReadContext user, System.Nullable<Assets.Model.Base.Gameplay.Common.BoostTypeId> boostType) {
			System.Collections.Generic.ICollection<Assets.Model.Base.Gameplay.Shop.BlackMarket.Data.UserBlackMarketItem> fabrics = user.BlackMarket.BoughtItems;

			// A null bought-items collection leaves Boosts untouched rather than clearing it.
			if (fabrics == null) {
				return;
			}

			List<Assets.ViewModel.Base.Forms.Boost.BoostItemContext> items = new List<BoostItemContext>();
			// Send-troops items come first and construction items second; both use OwnItemsOnly,
			// so only items the user has are listed.
			System.Collections.Generic.IEnumerable<Assets.ViewModel.Base.Forms.BlackMarket.BlackMarketItemBaseContext.Parameters> itemParameters = Enumerable.Concat(BlackMarket.BlackMarketItemsProvider.GetSendTroopsBoostItems(user, BlackMarket.BlackMarketItemsProvider.State.OwnItemsOnly), BlackMarket.BlackMarketItemsProvider.GetConstructionItems(user, BlackMarket.BlackMarketItemsProvider.State.OwnItemsOnly));

			foreach (var boostParameters in itemParameters) {
				var boost = boostParameters.Item.BoostData;

				// For a unit moving forward, items with TimeSeconds above zero are dropped,
				// leaving coefficient-based ones; otherwise items with a positive
				// SpeedUpCoeficient are dropped; items with Count 0 are always dropped.
				if ((CurrentState.MovingTroopsForvardFlag && (boost.TimeSeconds > 0)) || ((CurrentState.MovingTroopsForvardFlag == false) && (boost.SpeedUpCoeficient > 0)) || (boostParameters.Count == 0)) {
					continue;
				}
				BoostItemContext itemContext = new BoostItemContext();

				// Each item gets a copy of every target reference, so the item can build its own
				// command without this form.
				var itemState = new BoostItemContext.State {
					Item = boostParameters.Item, Count = boostParameters.Count, SoRef = CurrentState.SoRef, OrderRef = CurrentState.OrderRef, BoostTypeId = boostType, QuestStateRef = CurrentState.QuestStateRef, TroopsGroupId = CurrentState.TroopsGroupId, Units = CurrentState.UnitsRef, SkillRef = CurrentState.SkillRef, IsTroopsGoingBack = _movingTroopsStateOnInit == MovingTroopsState.Back, IdToUse = boostParameters.ItemId }
;

				// When an item boost starts, the button is hidden and the whole form is rebuilt
				// with a fresh read context, unless the model is inactive.
				itemState.OnStart.Subscribe(() => {
					HideButton.Set(true);

					if (AppModel.IsActive == false) {
						return;
					}

					using (var tempUser = AppModel.ReadUser()) {
						Set(tempUser);
					}
				}, null);

				// On finish the button is shown again, except for a forward-moving unit, where
				// _unitStateForvard keeps it hidden.
				itemState.OnFinish.Subscribe(() => {
					HideButton.Set(_unitStateForvard);
				}, null);

				itemContext.Set(itemState);

				items.Add(itemContext);
			} // end of foreach Assets.ViewModel.Base.Forms.BlackMarket.BlackMarketItemBaseContext.Parameters

			// Typed boosts and units moving back sort by AccelerationSeconds; forward-moving
			// units, or units with no recorded direction, sort by AccelerationCoefficient; both in
			// ascending order.
			if (boostType != null || (_movingTroopsStateOnInit == MovingTroopsState.Back)) {
				items.Sort((context, itemContext) => context.AccelerationSeconds.CompareTo(itemContext.AccelerationSeconds));
			} else {
				items.Sort((context, itemContext) => context.AccelerationCoefficient.CompareTo(itemContext.AccelerationCoefficient));
			}

			Boosts.Set(items);
		} // end of method BoostContext.FillBoostList

		/// <summary>
		/// Throws InvalidOperationException when AppModel is inactive, because later steps read
		/// static data.
		/// </summary>
		protected override void Refresh(Assets.Model.Base.Gameplay.UserReadContext user) {
			if (AppModel.IsActive == false) {
				throw new System.InvalidOperationException("Cannot init BoostContext without StaticData");
			}
			CheckEmptyState();

			CheckProgress(user);

			// Runs last so it restores the button state after CheckProgress; forward-moving units
			// keep it hidden.
			HideButton.Set(_unitStateForvard);
		} // end of method BoostContext.Refresh

		/// <summary>
		/// Leaves the form when the target is no longer in progress; otherwise resets the progress
		/// values through ResetProgress.
		/// </summary>
		private void CheckProgress(Assets.Model.Base.Gameplay.UserReadContext user) {
			System.Nullable<Assets.Model.Base.Gameplay.Common.BoostTypeId> boostType = CurrentState.GetBoostType(user);
			Assets.Model.Base.Gameplay.Common.SceneObjects.SceneObject so = CurrentState.SoRef.Get(user);
			Assets.Model.Base.Gameplay.Troops.TroopsOrder order = CurrentState.OrderRef.Get(user);

			if (boostType != null) {
				switch (boostType) {
				// A building counts as done when it is no longer in the in-construction list; here
				// the form is closed, while most other cases go back to the previous form.
				case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantBuilding: {
					if (user.Sector.GetBuildingInConstructionProgress(true).All(o => o != so)) {
						AppViewModel.Forms.Close();
						return;
					}

					break;
				}

				case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantTechnology: {
					if (so.InProgress == false) {
						AppViewModel.Forms.Close();
						return;
					}

					break;
				}

				// An inventory item that has left the user's inventory ends the boost.
				case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantInventoryItem: {
					if (user.Inventory.Items.All(o => o != so)) {
						AppViewModel.Forms.OpenPrevious();
						return;
					}

					break;
				}

				case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantTroopsOrder: {
					if (user.Troops.Factory.GetOrdersInProgress().All(troopsOrder => troopsOrder != order)) {
						AppViewModel.Forms.OpenPrevious();
						return;
					}

					break;
				}

				case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantTroopsQueue: {
					if (CurrentState.TroopsGroupId != null) {
						Assets.Model.Base.Gameplay.Troops.TroopsOrder[] orders = user.Troops.Factory.GetOrders(CurrentState.TroopsGroupId.Value);

						if (orders.Length == 0) {
							AppViewModel.Forms.OpenPrevious();
							return;
						}
					}

					break;
				}

				case Assets.Model.Base.Gameplay.Common.BoostTypeId.DailyQuest: {
					var state = CurrentState.QuestStateRef.Get(user);

					if (state.StateId == Assets.Model.Base.Gameplay.Quests.Data.QuestStateId.Completed) {
						AppViewModel.Forms.OpenPrevious();
						return;
					}

					break;
				}

				case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantSkill: {
					var skill = CurrentState.SkillRef.Get(user);

					if (skill.ConstructionInfo.IsInProgress == false) {
						AppViewModel.Forms.OpenPrevious();
						return;
					}

					break;
				}

				// Any boost type not handled above throws ArgumentOutOfRangeException.
				default: {
					throw new System.ArgumentOutOfRangeException();
				}

				}
			} else if (CurrentState.UnitsRef.IsNull == false) {
				// For a unit, only one that was moving back when Set ran and has now arrived
				// closes the form; forward-moving units keep it open.
				var unit = CurrentState.UnitsRef.Get(user);

				var isUnitComeBack = (_movingTroopsStateOnInit == MovingTroopsState.Back) && unit.StateMovingBack == null;

				if (isUnitComeBack) {
					AppViewModel.Forms.Close();
					return;
				}
			}

			// Reached only when the target is still active, since every exit above returns first.
			ResetProgress(user);
		} // end of method BoostContext.CheckProgress

		/// <summary>
		/// Called on normalization ticks to refresh the countdown text and price without rebuilding
		/// the item list.
		/// </summary>
		protected override void RefreshOnNormalized(Assets.Model.Base.Gameplay.UserReadContext user) {
			SetProgressTime(user);

			SetBoostData(user);
		} // end of method BoostContext.RefreshOnNormalized

		/// <summary>
		/// Fills the countdown labels; the queue case writes TotalTrainingTime, and all other cases
		/// write DevelopTime.
		/// </summary>
		public void SetProgressTime(Assets.Model.Base.Gameplay.UserReadContext user) {
			System.Nullable<Assets.Model.Base.Gameplay.Common.BoostTypeId> boostType = CurrentState.GetBoostType(user);

			if (boostType != null) {
				switch (boostType) {
				case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantBuilding: 
				case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantTechnology: 
				case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantTroopsOrder: 
				case Assets.Model.Base.Gameplay.Common.BoostTypeId.DailyQuest: 
				case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantInventoryItem: 
				case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantSkill: {
					var ci = CurrentState.GetConstructionInfo(user);

					var time = ci.GetLeftTime(user);

					// Under one second left, or no time at all, the duration is hidden; for
					// example 0.6 s gives ShowDuration false, and 75 s shows a short-format
					// string.
					if (time.HasValue) {
						if (time.Value.TotalSeconds >= 1) {
							ShowDuration.Set(true);

							if (ci.GetLeftTime(user).HasValue) {
								DevelopTime.Set(FormatHelper.GetDateTimeString(ci.GetLeftTime(user).Value, DateFormatModes.Short, false, false, false));
							}
						} else {
							ShowDuration.Set(false);
						}
					} else {
						ShowDuration.Set(false);
					}

					break;
				}

				// A queue uses the total time of all orders in the group, formatted in full mode,
				// instead of one remaining time.
				case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantTroopsQueue: {
					var constr = CurrentState.GetConstructionInfo(user);

					var leftTimeQueue = constr.GetTotalQeueueTime(user);

					TotalTrainingTime.Set(FormatHelper.GetDateTimeString(leftTimeQueue, DateFormatModes.Full, true));

					break;
				}
				} // end of switch
			} else {
				// Unit targets (null boost type) use the same countdown rules as single-object
				// boosts.
				var ci = CurrentState.GetConstructionInfo(user);

				var time = ci.GetLeftTime(user);

				if (time.HasValue) {
					if (time.Value.TotalSeconds >= 1) {
						ShowDuration.Set(true);

						if (ci.GetLeftTime(user).HasValue) {
							DevelopTime.Set(FormatHelper.GetDateTimeString(ci.GetLeftTime(user).Value, DateFormatModes.Short, false, false, false));
						}
					} else {
						ShowDuration.Set(false);
					}
				} else {
					ShowDuration.Set(false);
				}
			}
		} // end of method BoostContext.SetProgressTime

		/// <summary>
		/// Sets StartValue as a fraction from 0 to 1 and LeftTime in seconds for the progress bar;
		/// the first matching target kind returns.
		/// </summary>
		private void ResetProgress(Assets.Model.Base.Gameplay.UserReadContext user) {
			// Dropping the cached info makes the next GetConstructionInfo call build a new
			// instance.
			CurrentState.ClearConstructionInfo();

			System.Nullable<Assets.Model.Base.Gameplay.Common.BoostTypeId> boostType = CurrentState.GetBoostType(user);

			if ((boostType != null) && ((boostType == Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantTroopsOrder) == true)) {
				var order = CurrentState.OrderRef.Get(user);

				var count = order.TotalCount;

				var needMake = order.PendingCount;

				// Shows produced over total; for example TotalCount 10 and PendingCount 4 give
				// "(6/10)".
				UnitsCount.Set($"({count - needMake}/{count})");
			}

			// Quests without a start time or a deadline leave the progress values unchanged.
			if (CurrentState.QuestStateRef.IsNull == false) {
				var state = CurrentState.QuestStateRef.Get(user);

				if (state.TimeDeadline == null || state.TimeStarted == null) {
					return;
				}

				// passed is start minus now and so is negative, which is why Math.Abs is used;
				// started 600 s ago with a 2400 s window gives StartValue 0.25.
				var leftTime = state.TimeDeadline.Value - user.Normalization.Time;

				var passed = state.TimeStarted.Value - user.Normalization.Time;

				var startValue = Math.Abs(passed.TotalSeconds) / (state.TimeDeadline.Value - state.TimeStarted.Value).TotalSeconds;

				StartValue.Set((float)startValue);

				LeftTime.Set((float)leftTime.TotalSeconds);

				return;
			}

			// Unit Progress is a percentage; 40 gives StartValue 0.4.
			if (CurrentState.UnitsRef.IsNull == false) {
				var unit = CurrentState.UnitsRef.Get(user);

				if ((unit.Progress == null) || (unit.LeftTime == null)) {
					return;
				}

				var startValue = unit.Progress.Value / 100f;

				StartValue.Set(startValue);

				LeftTime.Set((float)unit.LeftTime.Value.TotalSeconds);

				return;
			}

			// All other targets take progress and left time from the shared construction info.
			var constructionInfo = CurrentState.GetConstructionInfo(user);

			var constructionProgress = constructionInfo.GetProgress(user);

			if ((constructionInfo.GetLeftTime(user) != null) && (constructionProgress != null)) {
				StartValue.Set(constructionProgress.Value / 100f);

				if (constructionInfo.GetLeftTime(user) == null) {
					return;
				}

				var leftTime = constructionInfo.GetLeftTime(user);

				if (leftTime != null) {
					LeftTime.Set((float)leftTime.Value.TotalSeconds);
				}
			} else {
				// Without timing data the bar starts empty and LeftTime is positive infinity.
				StartValue.Set(0);

				LeftTime.Set(float.PositiveInfinity);
			}
		} // end of method BoostContext.ResetProgress

		/// <summary>
		/// Computes the gold price and the free-boost flags; several cases leave for the previous
		/// form when the target is no longer in progress.
		/// </summary>
		private void SetBoostData(Assets.Model.Base.Gameplay.UserReadContext user) {
			// Reset to an empty Resources first, so a case that sets no price leaves a zero cost.
			_boostCost = new Assets.Model.Base.Gameplay.Common.Resources();

			System.Nullable<Assets.Model.Base.Gameplay.Common.BoostTypeId> boostType = CurrentState.GetBoostType(user);

			if (boostType != null) {
				if (boostType != null) {
					switch (boostType) {
					case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantBuilding: 
					case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantTechnology: 
					case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantInventoryItem: {
						_boostCost = user.Shop.GetInstantObjectBoostPrice(CurrentState.GetSceneObject(user));

						// The price is read before the in-progress check; if the object is
						// finished the method returns before BoostCost is updated.
						if (CurrentState.SoRef.Get(user).InProgress == false) {
							AppViewModel.Forms.OpenPrevious();
							return;
						}

						break;
					}

					case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantTroopsOrder: {
						_boostCost = user.Shop.GetInstantTroopsOrderPrice(CurrentState.GetTroopsOrder(user));

						break;
					}

					case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantTroopsQueue: {
						if (CurrentState.TroopsGroupId != null) {
							Assets.Model.Base.Gameplay.Troops.TroopsOrder[] orders = user.Troops.Factory.GetOrders(CurrentState.TroopsGroupId.Value);

							// An empty or missing order list for the group means the queue has
							// finished.
							if ((orders == null) || (orders.Length == 0)) {
								AppViewModel.Forms.OpenPrevious();
								return;
							}

							_boostCost = user.Shop.GetInstantTroopsQueuePrice(orders);
						}

						break;
					}

					case Assets.Model.Base.Gameplay.Common.BoostTypeId.DailyQuest: {
						var state = CurrentState.QuestStateRef.Get(user);

						_boostCost = user.Shop.GetInstantObjectPrice(Assets.Model.Base.Gameplay.Common.BoostTypeId.DailyQuest, state.QuestId);

						break;
					}

					case Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantSkill: {
						var skill = CurrentState.SkillRef.Get(user);

						if (skill.ConstructionInfo.IsInProgress == false) {
							AppViewModel.Forms.OpenPrevious();
							return;
						}

						_boostCost = user.Shop.GetInstantObjectPrice(Assets.Model.Base.Gameplay.Common.BoostTypeId.InstantSkill, skill.TypeId);

						break;
					}

					} // end of switch
				}
			} else {
				// Null boost type means a unit target; a finished unit (Progress 100) ends the
				// form.
				var unit = CurrentState.UnitsRef.Get(user);

				var progress = unit.Progress;

				if (progress == 100) {
					AppViewModel.Forms.OpenPrevious();
					return;
				}

				// Only a returning unit has a price; a forward-moving one gets zero cost and a
				// hidden button.
				if (unit.StateMovingBack != null) {
					_boostCost = user.Shop.GetInstantUnitReturnPrice(unit);

					_unitStateForvard = false;
				} else if (unit.StateMovingForward != null) {
					_boostCost = new Assets.Model.Base.Gameplay.Common.Resources();
					_unitStateForvard = true;
					HideButton.Set(true);
				}
			}

			// Only the gold part of the price is shown.
			BoostCost.Set((long)_boostCost.GoldMoney);

			if (boostType != Assets.Model.Base.Gameplay.Common.BoostTypeId.DailyQuest) {
				// A gold price under 0.01 in absolute value counts as free; for example 0.004
				// gives FreeBoost true and clears FreeBoostComing.
				FreeBoost.Set((Math.Abs(_boostCost.GoldMoney) < 0.01));

				if (FreeBoost) {
					FreeBoostComing.Set(false);
				}
			} else {
				FreeBoost.Set(false);

				FreeBoostComing.Set(false);
			}

			// The free-boost countdown uses the same construction info as the progress bar, and
			// GetBoostLeftTime shifts it.
			FreeBoostLeftTime.Set(FormatHelper.GetDateTimeString(GetBoostLeftTime(user, CurrentState.GetConstructionInfo(user)), DateFormatModes.Full, false));
		} // end of method BoostContext.SetBoostData

		/// <summary>
		/// Returns the time left minus five minutes, or zero when there is no time left; 12 minutes
		/// left gives 7, and 3 minutes gives minus 2.
		/// </summary>
		public System.TimeSpan GetBoostLeftTime(Assets.Model.Base.Gameplay.UserReadContext user, ConstructionViewModelInfo ci) {
			System.Nullable<System.TimeSpan> leftTime = ci.GetLeftTime(user);

			if (leftTime == null) {
				return TimeSpan.Zero;
			}

			System.TimeSpan freeBoostLeftTime = leftTime.Value - TimeSpan.FromMinutes(5);

			return freeBoostLeftTime;
		} // end of method BoostContext.GetBoostLeftTime

		/// <summary>
		/// Does nothing until SetBoostData has set a price or while the model is inactive.
		/// </summary>
		public void OnBoost() {
			if ((AppModel.IsActive == false) || (_boostCost == null)) {
				return;
			}

			// When the user lacks the resources, CheckAndOpen returns false and the boost stops
			// here.
			bool hasResourceToBuy = MiniBankHelper.CheckAndOpen(_boostCost);

			if (hasResourceToBuy == false) {
				return;
			}

			// Free boosts skip the confirmation popup; paid ones pass IfEnough as the popup's
			// callback.
			if (FreeBoost) {
				IfEnough();
			} else {
				AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, Popups.PurchaseConfirmationContext.State.MakePurchaseConfirmation(_boostCost, IfEnough));
			}
		} // end of method BoostContext.OnBoost

		/// <summary>
		/// Opens the black market on the boosts category so the user can buy more items.
		/// </summary>
		public void OnBuyBoosts() {
			AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarket.BlackMarketBaseContext.State(BlackMarket.Categories.Boosts));
		} // end of method BoostContext.OnBuyBoosts

		/// <summary>
		/// Target of the form; each constructor sets one reference, and QuestStateRef is a public
		/// field set directly.
		/// </summary>
		public class State {
			/// <summary>
			/// Cached result of GetBoostType; stays null for unit targets, so for them the lookup
			/// runs again on each call.
			/// </summary>
			private System.Nullable<Assets.Model.Base.Gameplay.Common.BoostTypeId> _boostType;

			public Assets.Model.Base.Gameplay.UserRef<Assets.Model.Base.Gameplay.Quests.Data.QuestState> QuestStateRef;

			public System.Nullable<long> TypeId;

			/// <summary>
			/// Single reused instance that GetConstructionInfo fills again on each call until
			/// ClearConstructionInfo drops it.
			/// </summary>
			private ConstructionViewModelInfo _constructionInfo;

			public State() {
			} // end of method State.State

			public State(Assets.Model.Base.Gameplay.UserRef<Assets.Model.Base.Gameplay.Common.SceneObjects.SceneObject> soRef) {
				SoRef = soRef;
			} // end of method State.State

			public State(Assets.Model.Base.Gameplay.UserRef<Assets.Model.Base.Gameplay.Troops.TroopsOrder> orderRef, long typeId) {
				OrderRef = orderRef;

				TypeId = typeId;
			} // end of method State.State

			public State(Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId troopsGroupId) {
				TroopsGroupId = troopsGroupId;
			} // end of method State.State

			public State(Assets.Model.Base.Gameplay.UserRef<Assets.Model.Base.Gameplay.Units.Unit> units) {
				UnitsRef = units;
			} // end of method State.State

			public State(Assets.Model.Base.Gameplay.UserRef<Assets.Model.Base.Gameplay.Skills.Skill> skill) {
				SkillRef = skill;
			} // end of method State.State

			public System.Nullable<Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId> TroopsGroupId {
				get;

				private set;
			} // State.TroopsGroupId.get // State.TroopsGroupId.set

			public Assets.Model.Base.Gameplay.UserRef<Assets.Model.Base.Gameplay.Common.SceneObjects.SceneObject> SoRef {
				get;

				private set;
			} // State.SoRef.get // State.SoRef.set

			public Assets.Model.Base.Gameplay.UserRef<Assets.Model.Base.Gameplay.Troops.TroopsOrder> OrderRef {
				get;

				private set;
			} // State.OrderRef.get // State.OrderRef.set

			public Assets.Model.Base.Gameplay.UserRef<Assets.Model.Base.Gameplay.Units.Unit> UnitsRef {
				get;

				private set;
			} // State.UnitsRef.get // State.UnitsRef.set

			public Assets.Model.Base.Gameplay.UserRef<Assets.Model.Base.Gameplay.Skills.Skill> SkillRef {
				get;

				private set;
			} // State.SkillRef.get // State.SkillRef.set

			/// <summary>
			/// Set by GetBoostType from the unit's forward movement state; false until GetBoostType
			/// has run for a unit target.
			/// </summary>
			public bool MovingTroopsForvardFlag {
				get;

				private set;
			} // State.MovingTroopsForvardFlag.get // State.MovingTroopsForvardFlag.set

			public Assets.Model.Base.Gameplay.Common.SceneObjects.SceneObject GetSceneObject(Assets.Model.Base.Gameplay.UserReadContext user) {
				return SoRef.Get(user);
			} // end of method State.GetSceneObject

			public Assets.Model.Base.Gameplay.Troops.TroopsOrder GetTroopsOrder(Assets.Model.Base.Gameplay.UserReadContext user) {
				return OrderRef.Get(user);
			} // end of method State.GetTroopsOrder

			public Assets.Model.Base.Gameplay.Skills.Skill GetSkill(Assets.Model.Base.Gameplay.UserReadContext user) {
				return SkillRef.Get(user);
			} // end of method State.GetSkill

			/// <summary>
			/// Fills the shared info from the first set reference in this order: scene object,
			/// order, troops group, unit, quest, skill.
			/// </summary>
			public ConstructionViewModelInfo GetConstructionInfo(Assets.Model.Base.Gameplay.UserReadContext user) {
				if (_constructionInfo == null) {
					_constructionInfo = new ConstructionViewModelInfo();
				}

				if (SoRef.IsNull == false) {
					var info = SoRef.Get(user).ConstructionInfo;

					_constructionInfo.Set(info);
				} else if (OrderRef.IsNull == false) {
					var startTime = user.Troops.Factory.GetOrderTotalStartTime(OrderRef.Get(user));

					var leftTime = user.Troops.Factory.GetOrderTotalTimeLeft(OrderRef.Get(user));

					// The order's end time is now plus the total time left; with no time left the
					// end time is null.
					_constructionInfo.Set(startTime, leftTime != null ? user.Normalization.Time + leftTime : null);
				} else if (TroopsGroupId != null) {
					_constructionInfo.Set(user, TroopsGroupId.Value);
				} else if (UnitsRef.IsNull == false) {
					_constructionInfo.Set(UnitsRef);
				} else if (QuestStateRef.IsNull == false) {
					var state = QuestStateRef.Get(user);

					if (state.TimeStarted != null && state.TimeDeadline != null) {
						_constructionInfo.Set(state.TimeStarted.Value, state.TimeDeadline.Value);
					}
				} else if (SkillRef.IsNull == false) {
					var info = SkillRef.Get(user).ConstructionInfo;

					_constructionInfo.Set(info);
				}

				return _constructionInfo;
			} // end of method State.GetConstructionInfo

			/// <summary>
			/// Later checks override earlier ones, so a skill reference wins over a quest, a quest
			/// over a troops group, and so on; a unit reference always forces null.
			/// </summary>
			public BoostTypeId? GetBoostType(Assets.Model.Base.Gameplay.UserReadContext user) {
				if (_boostType == null) {
					var soRef = SoRef;

					if (soRef.IsNull == false) {
						var type = SoRef.Get(user).Type;

						if (type.IsBuilding) {
							_boostType = BoostTypeId.InstantBuilding;
						} else if (type.IsTechnology) {
							_boostType = BoostTypeId.InstantTechnology;
						} else if (type.IsInventoryItem) {
							_boostType = BoostTypeId.InstantInventoryItem;
						}
					}

					// An order reference overrides any type that came from SoRef.
					if (OrderRef.IsNull == false) {
						_boostType = BoostTypeId.InstantTroopsOrder;
					}

					if (TroopsGroupId != null) {
						_boostType = BoostTypeId.InstantTroopsQueue;
					}

					if (QuestStateRef.IsNull == false) {
						_boostType = BoostTypeId.DailyQuest;
					}

					if (SkillRef.IsNull == false) {
						_boostType = BoostTypeId.InstantSkill;
					}

					var unitRef = UnitsRef;

					// A unit target returns null and records whether the unit is moving forward,
					// which FillBoostList and SetBoostData rely on.
					if (unitRef.IsNull == false) {
						_boostType = null;

						var unit = UnitsRef.Get(user);

						MovingTroopsForvardFlag = (unit.StateMovingForward != null);
					}
				}

				return _boostType;
			} // end of method State.GetBoostType

			/// <summary>
			/// Called by ResetProgress so timing is rebuilt from fresh model data.
			/// </summary>
			public void ClearConstructionInfo() {
				_constructionInfo = null;
			} // end of method State.ClearConstructionInfo
		} // end of class State

		/// <summary>
		/// None is the default until Set sees the unit moving in exactly one direction.
		/// </summary>
		public enum MovingTroopsState {
			None, 
			Back, 
			Forvard
		} // end of enum Assets.ViewModel.Base.Forms.Boost.BoostContext/MovingTroopsState
	} // end of class Assets.ViewModel.Base.Forms.Boost.BoostContext
} // end of namespace Assets.ViewModel.Base.Forms.Boost

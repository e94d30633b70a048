/*
 * Presents one construction worker slot of the building shop as bindable properties. A slot is
 * chosen either by index into the user's worker array through Set(int), which marks the context
 * dirty so Refresh rebuilds it, or from a black market item through Set(user, item), which fills
 * name, price and availability directly. Refresh derives the visible state and the bought, ready
 * and in-progress flags from the worker's state. RefreshOnNormalized only updates the
 * remaining-time text and caches the worker info that Refresh clears. The subscriptions to worker
 * changes and to normalization drive these two refreshes.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.BuildingShop {
	public class BuildingShopWorkerItemContext : RefreshableContext, IFakeableContext, ISettableContext<int> {
		/// <summary>
		/// These values are stored in VisibleState as ints.
		/// </summary>
		public enum State {
			Normal = 0,
			Next = 1,
			Disabled = 2
		}

		private int _workerIndex;
		private WorkerInfo _info;

		public readonly StringProperty WorkerName = new StringProperty();
		public readonly IntProperty VisibleState = new IntProperty();
		public readonly BoolProperty IsWorkerBought = new BoolProperty();
		public readonly BoolProperty IsReadyForWork = new BoolProperty();
		public readonly BoolProperty IsInProgress = new BoolProperty();
		public readonly IntProperty WorkerPrice = new IntProperty();
		public readonly StringProperty NextWorkerLabel = new StringProperty();
		public readonly StringProperty ObjectName = new StringProperty();
		public readonly IntProperty BuildingTypeId = new IntProperty();
		public readonly IntProperty BuildingLevel = new IntProperty();
		public readonly BoolProperty IsAdditionalWorker = new BoolProperty();
		public readonly StringProperty Time = new StringProperty();
		public readonly BoolProperty CanUseItem = new BoolProperty();

		public readonly UpgradeObjectContext UpgradeObject = new UpgradeObjectContext();

		public void Set(int workerIndex) {
			// An unchanged index skips MarkAsDirty, so repeated calls cause no rebuild.
			if(_workerIndex == workerIndex) {
				return;
			}

			_workerIndex = workerIndex;
			IsAdditionalWorker.Set(false);
			MarkAsDirty();
		}

		public void Set(UserReadContext user, BlackMarketItem item) {
			// An index of -1 is out of range, so Refresh returns without touching these values
			// because IsAdditionalWorker is true.
			_workerIndex = -1;
			WorkerName.Set(item.Name);
			IsAdditionalWorker.Set(true);
			WorkerPrice.Set((int)item.GetPrice(user).GoldMoney);
			CanUseItem.Set(user.BlackMarket.HasItems(item));
		}

		#region Overrides
		protected override void Subscribe(UserReadContext user) {
			Subscriber.Enable(user.Workers.OnChanged);
			Subscriber.EnableOnNormalized(user);
		}

		protected override void RefreshOnNormalized(UserReadContext user) {
			// The info is looked up once after each Refresh. An out-of-range index, including -1,
			// leaves Time unchanged.
			if(_info == null) {
				if(_workerIndex < 0 || _workerIndex >= user.Workers.Workers.Length) {
					return;
				}
				_info = user.Workers.Workers[_workerIndex];
			}

			// A worker without Until gets an empty time.
			string time = _info.Until == null ? string.Empty : GetTime(user, _info.Until.Value);
			Time.Set(time);
		}

		private string GetTime(UserReadContext user, DateTime time) {
			TimeSpan diff = time - user.Normalization.Time;
			// A deadline already past shows as empty. With Until 90 seconds after the
			// normalization time, a 90-second span is formatted in three-value mode.
			return diff.TotalSeconds < 0 ? string.Empty : FormatHelper.GetDateTimeString(diff, DateFormatModes.ThreeValues);
		}

		protected override void Refresh(UserReadContext user) {
			// Clearing the cache makes the next RefreshOnNormalized read the worker at the current
			// index.
			_info = null;

			if(_workerIndex < 0 || _workerIndex >= user.Workers.Workers.Length) {
				// Slots filled from a black market item keep their values. Other out-of-range
				// slots are reset and shown disabled.
				if(!IsAdditionalWorker) {
					RefreshFake();
					VisibleState.Set((int)State.Disabled);
				}

				return;
			}

			var workerInfo = user.Workers.Workers[_workerIndex];
			SceneObject building = workerInfo.BuildingObject;

			// A worker with an expiry time counts as an extra worker.
			IsAdditionalWorker.Set(workerInfo.Until != null);

			// Only locked slots from index 2 on are checked. With states Ready, Locked, Locked,
			// index 2 gets Next. A third consecutive locked slot gets Disabled. A locked slot at
			// index 0 or 1, or one after a non-locked slot, stays Normal.
			if(workerInfo.State == WorkerState.Locked && _workerIndex > 1) {
				WorkerInfo prev = user.Workers.Workers[_workerIndex - 1];
				WorkerInfo prevPrev = user.Workers.Workers[_workerIndex - 2];
				if(prev.State == WorkerState.Locked && prevPrev.State != WorkerState.Locked) {
					VisibleState.Set((int)State.Next);
				} else if(prev.State == WorkerState.Locked && prevPrev.State == WorkerState.Locked) {
					VisibleState.Set((int)State.Disabled);
				} else {
					VisibleState.Set((int)State.Normal);
				}
			} else {
				VisibleState.Set((int)State.Normal);
			}

			// Regular workers are numbered from 1; every extra worker gets the same name.
			WorkerName.Set(!IsAdditionalWorker ?
					Localizer.Instance.Localize("forms-buildingShop-workers_workerName", (_workerIndex + 1)) :
					Localizer.Instance.Localize("forms-buildingShop-workers_extraWorkerName")
			);
			NextWorkerLabel.Set(Localizer.Instance.Localize("forms-buildingShop-workers_nextWorker", _workerIndex));

			// A busy worker without a building falls through to the reset in the last branch. The
			// name shows the level under construction, one above the current level.
			if(workerInfo.State == WorkerState.Busy && building != null) {
				IsWorkerBought.Set(true);
				IsReadyForWork.Set(false);
				IsInProgress.Set(true);
				WorkerPrice.Set(0);
				ObjectName.Set(Localizer.Instance.Localize("forms-buildingShop-workers_objectName", building.Type.Name, building.ConstructionInfo.Level + 1));
				BuildingTypeId.Set(building.Type.Id);
				BuildingLevel.Set(BuildingFormatHelper.GetBuildingPreviewLevel(building));

				UpgradeObject.SetSceneObjectForUpgrade(new UserRef<SceneObject>(user, building));
			} else if(workerInfo.State == WorkerState.Ready) {
				IsWorkerBought.Set(true);
				IsReadyForWork.Set(true);
				IsInProgress.Set(false);
				WorkerPrice.Set(0);
				ObjectName.Set(string.Empty);
				BuildingTypeId.Set(-1);
				BuildingLevel.Set(0);
			} else if(workerInfo.State == WorkerState.Locked) {
				IsWorkerBought.Set(false);
				IsReadyForWork.Set(false);
				IsInProgress.Set(false);
				// A locked worker without a price shows 0.
				WorkerPrice.Set(workerInfo.Price != null ? (int)workerInfo.Price.GoldMoney : 0);
				ObjectName.Set(string.Empty);
				BuildingTypeId.Set(-1);
				BuildingLevel.Set(0);
				UpgradeObject.SetSceneObjectForUpgrade(new UserRef<SceneObject>());
			} else {
				RefreshFake();
			}
		}

		public void SetFake() {
			RefreshFake();
		}

		/// <summary>
		/// WorkerName, Time, NextWorkerLabel, IsAdditionalWorker, CanUseItem and UpgradeObject are
		/// left as they were.
		/// </summary>
		protected override void RefreshFake() {
			VisibleState.Set((int)State.Normal);
			IsWorkerBought.Set(false);
			IsReadyForWork.Set(false);
			IsInProgress.Set(false);
			WorkerPrice.Set(0);
			ObjectName.Set(string.Empty);
			BuildingTypeId.Set(-1);
			BuildingLevel.Set(0);
		}
		#endregion

		#region Binds
		public void OnBuyClick() {
			// Only the extra-worker flag and -1 are passed; this slot's index is not.
			ConstructionWorkerHelper.BuyAndUseWorker(IsAdditionalWorker, -1);
		}
		#endregion
	}
}

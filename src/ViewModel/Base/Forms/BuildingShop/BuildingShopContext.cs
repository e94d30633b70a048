/*
 * Runs a building shop form with three tabs: regular buildings, workers and defensive buildings.
 * Refresh picks a mode from the kind of the slot in CurrentState.SlotId. Turret, robot and decor
 * slots fill DefensiveBuildings directly; other slots go through TabIndex, whose change handler
 * calls ChangeTab. ChangeTab stores the tab in _openedTab and CurrentState and fills either
 * Workers or RegularBuildings. Building lists are sorted by locked status, then the recommended
 * quest building, then defence points or shop weight, then id, and are filtered by slot kind
 * before being published.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Questinfo;

namespace Assets.ViewModel.Base.Forms.BuildingShop
{
	public class BuildingShopContext : FormContext<BuildingShopContext.State>
	{
		public readonly BoolProperty IsShowDefensiveBuildings = new BoolProperty();
		public readonly Collection<BuildingShopItemContext> RegularBuildings = new Collection<BuildingShopItemContext>();
		public readonly Collection<BuildingShopWorkerItemContext> Workers = new Collection<BuildingShopWorkerItemContext>();
		public readonly Collection<BuildingShopItemContext> DefensiveBuildings = new Collection<BuildingShopItemContext>();
		public readonly Property<int> TabIndex = new Property<int>();

		/// <summary>
		/// Holds the tab being shown. ChangeTab reads its previous value to decide whether to clear
		/// Workers, and GetBuildingsData and the sort read it to pick a ShopTabs entry and a sort
		/// key.
		/// </summary>
		private Tabs _openedTab;

		public class State
		{
			public int? SlotId;
			public int? ScrollToSceneObjectTypeId;
			public Tabs TabToOpen;
			public UserRef<SceneObject> CurrentRobotRef;
		}

		public BuildingShopContext() { }

		protected override void Initialize(UserReadContext user)
		{
			CheckEmptyState();
			// Subscribed once here, so each later TabIndex change runs ChangeTab through
			// TabIndexOnChange.
			TabIndex.OnChange += TabIndexOnChange;
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Workers.OnChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			SlotKindId? slotKind = GetCurrentSlotKind();

			// A null kind means no SlotId was given or no slot in SlotData has that id. Only the
			// Workers tab may open in that case; any other tab throws.
			if (slotKind == null)
			{
				if (CurrentState.TabToOpen != Tabs.Workers)
				{
					throw new NullReferenceException("SlotId must be setted");
				}

				TabIndex.Set((int) CurrentState.TabToOpen);
				ChangeTab(user);
				return;
			}

			switch (slotKind)
			{
				case SlotKindId.Turrets:
				case SlotKindId.Robots:
				case SlotKindId.Decor:
					// Forcing _openedTab makes GetBuildingsData read ShopTabs[2] and makes the
					// sort use defence points. TabIndex is left untouched in this branch.
					IsShowDefensiveBuildings.Set(true);
					_openedTab = Tabs.DefensiveBuildings;
					FillBuildingCollections(user, DefensiveBuildings);
					// Decor slots get the general title; turret and robot slots get the
					// tower-defence title.
					TitleText.SetLocalizedValue(slotKind == SlotKindId.Decor ? "forms-buildingShop-title" : "forms-buildingShop-towerDefence");
					break;
				default:
					TitleText.SetLocalizedValue("forms-buildingShop-title");
					IsShowDefensiveBuildings.Set(false);
					int tab = (int) CurrentState.TabToOpen;

					// When TabIndex already holds the wanted tab, ChangeTab is called directly so
					// the list is still filled even if Set would report no change.
					if (TabIndex.Value == tab)
					{
						ChangeTab(user);
					}
					else
					{
						TabIndex.Set(tab);
					}

					break;
			}
		}

		protected override void RefreshFake()
		{
			// Design-time placeholders: 25 regular items, 4 workers and 25 defensive items, with
			// the defensive section shown.
			CollectionUtils.Set(RegularBuildings, 25, ContextUtils.MakeFake<BuildingShopItemContext>);
			CollectionUtils.Set(Workers, 4, ContextUtils.MakeFake<BuildingShopWorkerItemContext>);
			IsShowDefensiveBuildings.Set(true);
			CollectionUtils.Set(DefensiveBuildings, 25, ContextUtils.MakeFake<BuildingShopItemContext>);
		}

		protected override void OnDisabled()
		{
			DisableWorkers();
		}

		private void TabIndexOnChange()
		{
			// ChangeTab needs a user read context, so nothing happens while the app model is
			// inactive. The context is disposed after the tab is filled.
			if (!AppModel.IsActive)
			{
				return;
			}

			using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
			{
				ChangeTab(user);
			}
		}

		private void ChangeTab(UserReadContext user)
		{
			// The old tab is captured before it is overwritten so that leaving Workers clears the
			// worker list. Entering Workers returns before any building refill, so
			// RegularBuildings keeps its previous items.
			Tabs lastTab = _openedTab;
			_openedTab = (Tabs) TabIndex.Value;
			CurrentState.TabToOpen = _openedTab;

			if (_openedTab == Tabs.Workers)
			{
				EnableWorkers(user);
				return;
			}

			if (lastTab == Tabs.Workers)
			{
				DisableWorkers();
			}

			FillBuildingCollections(user, RegularBuildings);
		}

		private void EnableWorkers(UserReadContext user)
		{
			// Sizes the list to the user's worker count first; purchase offers are appended after
			// those entries.
			Workers.SetByIndex(user.Workers.Workers.Length);
			int activeWorkers = user.Workers.Workers.Count(workerInfo => workerInfo.State != WorkerState.Disabled);

			// Only workers not in the Disabled state count. For example, with MaxCount 5 and 3
			// active plus 2 disabled workers, 3 < 5, so every black-market worker offer found is
			// appended.
			if (activeWorkers >= user.Workers.MaxCount)
			{
				return;
			}

			foreach (int typeId in StaticData.Current.BlackMarketData.AdditionalWorkersIds)
			{
				BlackMarketItem data = StaticData.Current.BlackMarketData.GetType(typeId);

				if (data == null)
				{
					continue;
				}

				var workerInfo = new BuildingShopWorkerItemContext();
				workerInfo.Set(user, data);
				Workers.Add(workerInfo);
			}
		}

		private void DisableWorkers()
		{
			Workers.Set(null);
		}

		private void FillBuildingCollections(UserReadContext user, Collection<BuildingShopItemContext> collection)
		{
			List<SceneObjectType> buildingsData = GetBuildingsData(user);
			SlotKindId? slotKind = GetCurrentSlotKind();

			// Keyed by type id; Add throws if a tab lists the same type twice.
			var lockedTypesData = new Dictionary<long, bool>();

			foreach (SceneObjectType sot in buildingsData)
			{
				ICollection<RequiredObject> missingObjects = user.Buying.GetBuyingObject(sot).Buyable.MissingObjects;
				// A type is locked only if some missing requirement is not a black-market pack
				// item. A null or empty list, or one holding only pack items, leaves the type
				// unlocked.
				bool isLocked = missingObjects != null && missingObjects.Any(o => o.RequiredType != RequiredType.BlackMarketPackItem);
				lockedTypesData.Add(sot.Id, isLocked);
			}

			// Sorts in place. When GetBuildingsData returns the ShopTabs list itself, this
			// reorders that shared list.
			buildingsData.Sort((a, b) =>
			{
				int rv;

				if (TrySortByLockedStatus(lockedTypesData, a, b, out rv)) { return rv; }
				if (TrySortByRecommendedQuest(a, b, out rv)) { return rv; }

				if (_openedTab == Tabs.DefensiveBuildings)
				{
					if (TrySortByDefencePoints(a, b, out rv)) { return rv; }
				}
				else
				{
					if (TrySortByWeight(a, b, out rv)) { return rv; }
				}

				return a.Id.CompareTo(b.Id);
			});

			// Cleared after sorting, so the recommended building is lifted to the front in this
			// one fill only.
			QuestsUtils.RecommendedQuestBuildingTypeId = null;

			// Filtering happens after sorting, so Index is the position among the visible items
			// only.
			collection.Set(buildingsData
				.Where(sot => IsBuildingVisible(sot, slotKind))
				.Select((sot, index) => CreateContextData(sot, lockedTypesData, index)));
		}

		private List<SceneObjectType> GetBuildingsData(UserReadContext user)
		{
			List<SceneObjectType> buildingsData;

			// For a robot upgrade, only types whose level-1 defence bonus exceeds the robot's are
			// kept. If either value is null, the lifted comparison is false and the type is
			// dropped.
			if (!CurrentState.CurrentRobotRef.IsNull && _openedTab == Tabs.DefensiveBuildings)
			{
				SceneObject robot = CurrentState.CurrentRobotRef.Get(user);
				BuildingLevelInfo sotRobotlevelInfo = robot.Type.BuildingInfo.GetLevelInfo(1);
				buildingsData = user.Buying.ShopTabs[(int) _openedTab]
					.Where(sot =>
					{
						BuildingLevelInfo levelInfo = sot.BuildingInfo.GetLevelInfo(1);
						return levelInfo.DefenceBonusPoints > sotRobotlevelInfo.DefenceBonusPoints;
					})
					.ToList();
			}
			else
			{
				buildingsData = user.Buying.ShopTabs[(int) _openedTab];
			}

			return buildingsData;
		}

		private bool TrySortByLockedStatus(Dictionary<long, bool> lockedTypes, SceneObjectType left, SceneObjectType right, out int value)
		{
			value = 0;

			// Unlocked types sort before locked ones; if both have the same status, the next
			// criterion decides.
			if (lockedTypes[left.Id] && !lockedTypes[right.Id])
			{
				value = 1;
				return true;
			}

			if (!lockedTypes[left.Id] && lockedTypes[right.Id])
			{
				value = -1;
				return true;
			}

			return false;
		}

		private bool TrySortByRecommendedQuest(SceneObjectType a, SceneObjectType b, out int value)
		{
			value = 0;

			// The recommended quest building sorts ahead of every other type.
			if (QuestsUtils.RecommendedQuestBuildingTypeId != null)
			{
				var idx = QuestsUtils.RecommendedQuestBuildingTypeId.Value;

				if (a.Id == idx && b.Id != idx)
				{
					value = -1;
					return true;
				}

				if (a.Id != idx && b.Id == idx)
				{
					value = 1;
					return true;
				}
			}

			return false;
		}

		private bool TrySortByDefencePoints(SceneObjectType a, SceneObjectType b, out int value)
		{
			value = 0;
			int? left = a.BuildingInfo.GetLevelInfo(1).DefenceBonusPoints;
			int? right = b.BuildingInfo.GetLevelInfo(1).DefenceBonusPoints;

			// Types with defence points come before those without. When both have points, they
			// sort ascending: 3 against 7 gives -1.
			if (left != null && right == null)
			{
				value = -1;
				return true;
			}

			if (left == null && right != null)
			{
				value = 1;
				return true;
			}

			// By this point, left being non-null means right is non-null too; equal values fall
			// through to the next key.
			if (left != null && left.Value != right.Value)
			{
				value = left.Value.CompareTo(right.Value);
				return true;
			}

			return false;
		}

		private bool TrySortByWeight(SceneObjectType a, SceneObjectType b, out int value)
		{
			value = 0;

			// Same rule as defence points, applied to ShopWeight: weighted types come first, in
			// ascending weight.
			if (a.GraphicsInfo.ShopWeight != null && b.GraphicsInfo.ShopWeight == null)
			{
				value = -1;
				return true;
			}

			if (a.GraphicsInfo.ShopWeight == null && b.GraphicsInfo.ShopWeight != null)
			{
				value = 1;
				return true;
			}

			if (a.GraphicsInfo.ShopWeight != null && a.GraphicsInfo.ShopWeight.Value != b.GraphicsInfo.ShopWeight.Value)
			{
				value = a.GraphicsInfo.ShopWeight.Value.CompareTo(b.GraphicsInfo.ShopWeight.Value);
				return true;
			}

			return false;
		}

		private BuildingShopItemContext.Data CreateContextData(SceneObjectType sot, IDictionary<long, bool> lockedTypesData, int index)
		{
			return new BuildingShopItemContext.Data
			{
				Type = sot,
				IsLocked = lockedTypesData[sot.Id],
				SlotId = CurrentState.SlotId,
				CurrentRobotRef = CurrentState.CurrentRobotRef,
				Index = index,
			};
		}

		/// <summary>
		/// Virtual so that derived forms can change which sorted types are shown.
		/// </summary>
		protected virtual bool IsBuildingVisible(SceneObjectType sot, SlotKindId? slotKind)
		{
			return !IsLockedBySlot(sot, slotKind);
		}

		private SlotKindId? GetCurrentSlotKind()
		{
			if (CurrentState.SlotId != null)
			{
				SlotInfo slot = StaticData.Current.SlotData.Slots.Find(s => s.Id == CurrentState.SlotId);

				if (slot != null)
				{
					return slot.KindId;
				}
			}

			return null;
		}

		private bool IsLockedBySlot(SceneObjectType sot, SlotKindId? slotKind)
		{
			if (slotKind != null)
			{
				SlotKindId? sotSlot = sot.BuildingInfo.SlotKind;
				// When a slot is given, types with a different slot kind or with none are hidden.
				// Without a slot, every type is visible.
				return sotSlot != slotKind || sotSlot == null;
			}

			return false;
		}

		/// <summary>
		/// The numeric values 0, 1 and 2 double as the TabIndex value and as the index into
		/// ShopTabs.
		/// </summary>
		public enum Tabs
		{
			RegularBuildings,
			Workers,
			DefensiveBuildings,
		}
	}
}

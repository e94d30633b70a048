/*
 * Builds the command center form: a tab strip with one tab per Tab value, and four troop totals
 * shown beside it. Initialize finds the sector's command center building, sets the title and keeps
 * a reference for the Info tab. Refresh then picks the tab to show and recomputes the totals. The
 * chosen tab is saved into State when the form is disabled, so reopening the form restores it.
 * Back navigation first drops troop-sending or troop-info forms lying directly behind this one.
 */
using System;
using System.Linq;

using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.CommandCenter.TroopsInSector;
using Assets.ViewModel.Base.Forms.CommandCenter.UnitsAtFront;
using Assets.ViewModel.Base.Forms.CommandCenter.MovingUnits;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.ViewModel.Base.Forms.CommandCenter.Contacts;
using Assets.ViewModel.Base.Forms.CommandCenter.Locations;

namespace Assets.ViewModel.Base.Forms.CommandCenter
{
	public class CommandCenterContext : FormContext<CommandCenterContext.State>
	{
		public readonly TabsContext Tabs;
		/// <summary>
		/// Set in Initialize and read lazily by the Info tab's callback, so it is null until
		/// Initialize has run.
		/// </summary>
		private UserRef<SceneObject> _objectRef;
		
		#region sub viewmodel

		/// <summary>
		/// Each total is a sum of troop capacities rather than a count of units, except that
		/// MovingUnitsCount also adds the number of trading units.
		/// </summary>
		public readonly StringProperty CastleGarrisonCount = new StringProperty();
		public readonly StringProperty FrontGarrisonCount = new StringProperty();
		public readonly StringProperty MovingUnitsCount = new StringProperty();
		public readonly StringProperty LocationsGarrisonCount = new StringProperty();

		#endregion

		/// <summary>
		/// Tabs.Index is cast to and from this enum, so the declared order must match the order in
		/// which the constructor adds the tab items.
		/// </summary>
		public enum Tab
		{
			Info,
			TroopsInSector,
			UnitsAtFront,
			MovingUnits,
			Mines
		}

		public CommandCenterContext()
		{
			// Enum.GetValues returns the values sorted by value, which is 0..4 here, so each tab
			// item lands at the index equal to its enum value.
			var tabs = (Tab[])Enum.GetValues(typeof(Tab));
			var tabItems = new TabItem[tabs.Length];
			for (int i = 0; i < tabs.Length; i++)
			{
				// These are virtual calls made during construction, so a subclass override runs
				// before that subclass's own constructor body.
				tabItems[i] = CreateTabItem(tabs[i]);
			}
			Tabs = new TabsContext(tabItems);
		}
		
		/// <summary>
		/// The forms are checked in this order. Each one found directly behind the command center
		/// is removed before going back.
		/// </summary>
		private static readonly FormType[] FormsToSkipOnBackClick = new[]
		{
			FormType.TroopsSendingForm,
			FormType.TroopsInfo
		};

		protected override void Initialize(UserReadContext user)
		{
			// Only the first command center, index 0, is used. If the sector has none, the form
			// cannot open.
			SceneObject commandCenter = user.Sector.GetBuildingByType(Model.Base.Gameplay.Common.SceneObjectTypes.BuildingTypeId.BuildingIdCommandCenter, 0);

			if (commandCenter == null)
			{
				throw new NullReferenceException("commandCenter SceneObject not found");
			}

			TitleText.Set(commandCenter.Type.Name);

			_objectRef = new UserRef<SceneObject>(user, commandCenter);
		}
		
		protected override void Refresh(UserReadContext user)
		{
			// Static data is required only while the app model is active.
			if (AppModel.IsActive && StaticData.Current == null)
			{
				throw new InvalidOperationException("Cannot init CommandCenter without StaticData");
			}

			CheckEmptyState();

			// When the quest helper reports the command center as the current target, the Info tab
			// is forced open; otherwise the tab saved in State is used.
			var defaultTabToOpen = Questinfo.QuestsUtils.CheckTargetBuilding(user, Model.Base.Gameplay.Common.SceneObjectTypes.BuildingTypeId.BuildingIdCommandCenter) ? Tab.Info : CurrentState.TabToOpen;
			Tabs.Index = (int)defaultTabToOpen;

			SetGarrisonsCount(user);
		}

		protected override void OnDisabled()
		{
			// Storing the index lets the next Refresh reopen the same tab.
			CurrentState.TabToOpen = (Tab)Tabs.Index;
		}

		protected virtual TabItem GetInfoTab()
		{
			var tabContext = new BuildingInfoTabContext(false);
			return new TabItem(
					tabContext,
					() => tabContext.Set(_objectRef)
					);
		}

		protected virtual TabItem GetTroopsInSectorTab()
		{
			return new TabItem(
					new TroopsInSectorContext()
					);
		}

		protected virtual TabItem GetUnitsAtFrontTab()
		{
			return new TabItem(
					new UnitsAtFrontContext()
					);
		}

		protected virtual TabItem GetMovingUnitsTab()
		{
			return new TabItem(
					new MovingUnitsContext()
					);
		}

		protected virtual TabItem GetMinesTab()
		{
			return new TabItem(
					new LocationsContext()
					);
		}
		
		private static long GetGarrisonCount(UserReadContext user, UnitFilterStateId state)
		{
			long count = 0;

			// Counts only this user's troop units in the given state, across all orders, summing
			// each payload's capacity. For example, two units of 50 and 30 give 80.
			foreach (var unit in user.Units.GetUnits(UnitFilterTypeId.Troops, state, UnitFilterOwnerId.ThisUser, Model.Base.Gameplay.Troops.TroopsOrderId.All))
			{
				count += unit.TroopsPayload.Troops.Capacity();
			}

			return count;
		}

		private static long GetTradeCount(UserReadContext user, UnitFilterStateId state)
		{
			return user.Units.GetUnits(UnitFilterTypeId.Trading, state, UnitFilterOwnerId.ThisUser, Model.Base.Gameplay.Troops.TroopsOrderId.All).Count;
		}

		private void SetGarrisonsCount(UserReadContext user)
		{
			// Location garrisons exclude locations that are alliance-occupied towers. This applies
			// only when the user is in an alliance and the tower list is not null.
			var occupiedLocationUnits = user.Units.FindInOccupatedLocationUnits();
			var locationIds = occupiedLocationUnits.Select(loc => loc.Key);

			if (user.Alliance.HasAlliance)
			{
				var towerIds = user.Alliance.Towers.OccupiedTowerIds;
				if (towerIds != null)
				{
					locationIds = locationIds.Where(location => !towerIds.Contains(location));
				}
			}
			// Each remaining location id is looked up in FindInLocationUnits, and its payload
			// capacity is added. For example, locations holding 40 and 25 give 65.
			long LocationsGarrisonCountSum = locationIds.Sum(locId => user.Units.FindInLocationUnits()[locId].TroopsPayload.Troops.Capacity());
			LocationsGarrisonCount.Set(LocationsGarrisonCountSum);
			FrontGarrisonCount.Set(GetGarrisonCount(user, UnitFilterStateId.InOtherSector));
			// The castle total adds the user's own sector troops, allied troops in the sector and
			// bunker troops.
			CastleGarrisonCount.Set(user.Troops.Get().Capacity() + user.Units.GetAllyTroopsInSectorAmount() + user.Units.GetTroopsInBunkerAmount());
			// Two moving troop units of 50 and 30 plus 3 moving trading units give 83.
			MovingUnitsCount.Set(GetGarrisonCount(user, UnitFilterStateId.Moving) + GetTradeCount(user, UnitFilterStateId.Moving));
		}

		private TabItem CreateTabItem(Tab tab)
		{
			switch (tab)
			{
				case Tab.Info:
					return GetInfoTab();
				case Tab.TroopsInSector:
					return GetTroopsInSectorTab();
				case Tab.UnitsAtFront:
					return GetUnitsAtFrontTab();
				case Tab.MovingUnits:
					return GetMovingUnitsTab();
				case Tab.Mines:
					return GetMinesTab();
			}

			// Any value outside the five cases yields a null tab item.
			return null;
		}

		public override void OnBackClick()
		{
			foreach (var formType in FormsToSkipOnBackClick)
			{
				// Only the form immediately behind this one is inspected. After one removal, the
				// whole check runs again on the next frame until no listed form is behind.
				var nextForm = AppViewModel.Forms.PreviousForm;
				if (nextForm != null
					&& nextForm.Type == formType)
				{
					AppViewModel.Forms.RemovePrevious();
					AppViewModel.CallOnNextFrame(OnBackClick);
					return;
				}
			}
			base.OnBackClick();
		}

		public class State
		{
			/// <summary>
			/// Nullable, though both constructors assign a value, with Info as the default.
			/// </summary>
			public Tab? TabToOpen;

			public State()
				: this(Tab.Info)
			{

			}

			public State(Tab tabToOpen)
			{
				TabToOpen = tabToOpen;
			}
		}
	}
}

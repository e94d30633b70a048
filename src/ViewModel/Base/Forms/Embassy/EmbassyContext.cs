/*
 * Runs the embassy form: a tab strip with one tab per Tab value, plus a settings button shown only
 * to the alliance leader. The constructor creates every tab up front, and each tab's init action
 * later reads fields that Refresh keeps current: the alliance id and the statistics and diplomacy
 * permissions. Initialize requires the consulate building. While the player has no alliance, the
 * form listens to alliance changes so that joining or creating one switches to the alliance info
 * tab.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.AllianceSettings;
using Assets.ViewModel.Base.Forms.BuildingInfo;

namespace Assets.ViewModel.Base.Forms.Embassy
{
	public class EmbassyContext : FormContext<EmbassyContext.State>
	{
		public readonly TabsContext Tabs;
		public readonly BoolProperty ShowSettings = new BoolProperty();
		public readonly BoolProperty HasAnAlliance = new BoolProperty();

		private long _allianceId = -1;

		private UserRef<SceneObject> _userRef;

		private bool _userCanSeeStatistics;
		private bool _userCanDiplomacy;
		private bool _userWasNotInAlliance;
		private bool _userInAllianceLastRefresh;

		public EmbassyContext()
		{
			// Enum.GetValues returns the values sorted, so tabItems[i] holds Tab value i, and
			// Tabs.Index = (int)TabToOpen selects the matching tab. For example, Alliances = 3
			// lands at index 3.
			var tab = (Tab[])Enum.GetValues(typeof (Tab));
			var tabItems = new TabItem[tab.Length];
			for (var i = 0; i < tab.Length; i++)
			{
				tabItems[i] = CreateTabItem(tab[i]);
			}
			Tabs = new TabsContext(tabItems);
		}

		protected override void Initialize(UserReadContext user)
		{
			CheckEmptyState();
			
			HelpText.Set("helperWizard-descriptions-embassyForm");

			// The form cannot open without a consulate in the sector; if there is none, an
			// exception is thrown.
			var embassy = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdConsulate);
			if (embassy == null)
			{
				throw new Exception("SceneObject not found");
			}
			_userRef = new UserRef<SceneObject>(user, embassy);
			TitleText.Set(embassy.Type.Name);
		}

		protected override void Subscribe(UserReadContext user)
		{
			// Alliance changes are watched only when the player starts without an alliance; a
			// player already in one does not subscribe.
			_userWasNotInAlliance = !user.Alliance.HasAlliance || !user.Alliance.UserAllianceId.HasValue;
			if (_userWasNotInAlliance)
			{
				Subscriber.Enable(user.Alliance.OnChanged);
			}
		}

		protected override void Refresh(UserReadContext user)
		{
			HasAnAlliance.Set(user.Alliance.HasAlliance);
			AllianceMemberRankId rank;
			if (user.Alliance.UserAllianceId != null)
			{
				// _allianceId starts at -1 and keeps its last seen value after the player leaves,
				// so OpenSettings and the info tab still use the former id.
				_allianceId = user.Alliance.UserAllianceId.Value;
			}
			if (HasAnAlliance)
			{
				// On the first refresh after the player joins, the form picks the info tab,
				// resubscribes and returns before applying the tab index and the settings flag.
				if (_userWasNotInAlliance)
				{
					CurrentState.TabToOpen = Tab.AllianceInfo;
					MarkAsDirtyAndResubscribe();
					return;
				}
				else
				{
					_userInAllianceLastRefresh = true;
					if (user.Alliance.UserRankId != null)
					{
						rank = user.Alliance.UserRankId.Value;
						_userCanSeeStatistics = user.Alliance.Permissions.HasPermission(rank, AlliancePermissionType.Statistics);
						_userCanDiplomacy = user.Alliance.Permissions.HasPermission(rank, AlliancePermissionType.Diplomatic);
					}
				}
			}
			else if (_userInAllianceLastRefresh)
			{
				_userInAllianceLastRefresh = false;
				CurrentState.TabToOpen = Tab.Alliances;
			}
			Tabs.Index = (int)CurrentState.TabToOpen;
			// Settings are shown only when the current alliance matches the stored id and the
			// player's rank is Leader.
			ShowSettings.Set(user.Alliance.HasAlliance
				&& user.Alliance.Id == _allianceId
				&& user.Alliance.UserRankId != null && user.Alliance.UserRankId == AllianceMemberRankId.Leader);
		}

		protected virtual TabItem GetAllianceInfoTab()
		{
			var context = new AllianceInfoControlContext();
			// These values are read when the tab initializes, not when it is created, so they
			// reflect the latest Refresh.
			void initializeAction()
			{
				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					context.Set(user, _allianceId, _userCanSeeStatistics, _userCanDiplomacy);
				}
			}

			return new TabItem(
				context,
				initializeAction);
		}

		protected virtual TabItem GetAlliancesTab()
		{
			var context = new AlliancesTabContext();
			void initializeAction()
			{
				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					context.UpdateCommandStatus(user);
				}
			}
			return new TabItem(
				context, initializeAction);
		}

		protected virtual TabItem GetBuildingInfoTab()
		{
			var context = new BuildingInfoTabContext();
			return new TabItem(context,
				() => context.Set(_userRef));
		}

		protected virtual TabItem GetCreateAllianceTab()
		{
			var context = new CreateAllianceContext();
			return new TabItem(context);
		}

		private TabItem CreateTabItem(Tab tab)
		{
			switch (tab)
			{
				case Tab.AllianceInfo: return GetAllianceInfoTab();
				case Tab.Alliances: return GetAlliancesTab();
				case Tab.BuildingInfo: return GetBuildingInfoTab();
				case Tab.CreateAlliance: return GetCreateAllianceTab();
				// The news and diplomacy values each get their own alliance-info tab context.
				case Tab.AllianceNews:
				case Tab.Diplomacy: return GetAllianceInfoTab();
				default: throw new InvalidOperationException("Tab doesn't exists");
			}
		}
		
		public void OpenSettings()
		{
			AppViewModel.Forms.Open(FormType.AllianceSettingsForm, new AllianceSettingsContext.State { AllianceId = _allianceId });
		}

		
		public enum Tab
		{
			BuildingInfo = 0,
			AllianceInfo = 1,
			CreateAlliance = 2,
			Alliances = 3,
			AllianceNews = 4,
			Diplomacy = 5
		}

		public class State
		{
			public Tab TabToOpen;
		}
	}
}

/*
 * Drives the alliance mission form, which shows the mission whose id is in its State, tracks
 * whether it is completed and switches between the description, mission info and ratings tab
 * contexts through TabIndex. Refresh reruns when the user's alliance missions change and picks the
 * tab to show. Every tab switch goes through TabIndexOnChange, which disables the old tab context,
 * passes the mission id to the new one and enables it. Only the current tab is enabled or disabled
 * along with the form.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common;
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Forms.MyItems;
using Assets.ViewModel.Base.Forms.BlackMarket;


namespace Assets.ViewModel.Base.Forms.AllianceMissionForm
{
    public class AllianceMissionContext : FormContext<AllianceMissionContext.State>
	{
		/// <summary>
		/// These values match the TabIndex integers, and any other index shows no tab.
		/// </summary>
		public enum Tab
		{
			Description = 0,
			MissionInfo,
			Ratings
		}

        public class State
        {
            public long MissionId;
        }

        public readonly BoolProperty MissionCompleted = new BoolProperty();
        public readonly IntProperty TabIndex = new IntProperty();

        public readonly AllianceMissionDescriptionContext Description = new AllianceMissionDescriptionContext();
        public readonly AllianceMissionInfoContext MissionInfo = new AllianceMissionInfoContext();
        public readonly AllianceMissionRatings Ratings = new AllianceMissionRatings();

		private IContext _currentTab;
		private Tab _lastOpenedTab;

		protected override void Initialize(UserReadContext user)
		{
			TabIndex.OnChange += TabIndexOnChange;
			TitleText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-formTitle"));
        }

		protected override void OnStateChanged()
		{
			// Each opening starts with no tab shown, so an unfinished mission opens on its info tab.
			_currentTab = null;
		}

		protected override void Subscribe(UserReadContext user)
		{
            Subscriber.Enable(user.Alliance.Missions.OnMissionChanged);
            Subscriber.Enable(user.Alliance.Missions.OnChanged);
        }

		protected override void Refresh(UserReadContext user)
		{
            var mission = user.Alliance.Missions.GetAllianceMission(CurrentState.MissionId);
            var isAccomplished = mission != null && mission.MissionState == AllianceMissionState.Completed;

            MissionCompleted.Set(isAccomplished);

            // A completed mission always shows the Description tab. Setting TabIndex runs
            // TabIndexOnChange through the handler added in Initialize. When the index is already
            // 0, the handler is called directly instead, so the tab is rebound in either branch.
            if (MissionCompleted.Value)
            {
				if (TabIndex.Value != 0)
				{
					TabIndex.Set(0);
				}
				else
				{
					TabIndexOnChange();
				}
            }
            else
            {
                // An unfinished mission opens on the mission info tab when no tab is shown yet;
                // otherwise the user's tab is kept and rebound to the current mission.
				if (_currentTab == null && TabIndex.Value != 1)
				{
					TabIndex.Set(1);
				}
				else
				{
					TabIndexOnChange();
				}
            }
		}

        protected override void EnableChildren()
        {
			if (_currentTab != null)
				_currentTab.Enable();
		}

        protected override void DisableChildren()
        {
			if (_currentTab != null)
				_currentTab.Disable();
		}

        /// <summary>
        /// The old tab is disabled before the new one is fetched and enabled, so at most one tab is
        /// active. Selecting the same tab again disables it and then enables it again.
        /// </summary>
        private void TabIndexOnChange()
        {
			_lastOpenedTab = (Tab)TabIndex.Value;

			if (_currentTab != null)
			{
				_currentTab.Disable();
			}

			_currentTab = GetTabContext(_lastOpenedTab);

			if (_currentTab != null)
			{
				_currentTab.Enable();
			}
		}

        /// <summary>
        /// Each tab gets the mission id before it is returned, so switching tabs never shows a
        /// stale mission. An index outside the enum gives null.
        /// </summary>
        private IContext GetTabContext(Tab tab)
        {
            switch (tab)
            {
                case Tab.Description:
                    Description.SetMissionId(CurrentState.MissionId);
                    return Description;
                case Tab.MissionInfo:
                    MissionInfo.SetMissionId(CurrentState.MissionId);
                    return MissionInfo;
                case Tab.Ratings:
                    Ratings.SetMissionId(CurrentState.MissionId);
                    return Ratings;
            }
            return null;
        }
    }
}

/*
 * Drives a candidates form with two tabs, join requests and sent invites, enabling the chosen tab
 * context and disabling the previous one. TabIndex and CurrentState.TabToOpen are kept in step.
 * Refresh applies the state's tab to TabIndex, and TabIndexOnChange writes the chosen tab back to
 * the state. Enabling or disabling the form only touches the current tab.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Embassy.Members
{
	public class AllianceCandidatesContext : FormContext<AllianceCandidatesContext.State>
	{
		public readonly StringProperty RequestsTabName = new StringProperty();
		public readonly StringProperty InvitesTabName = new StringProperty();

		public readonly AllianceRequestsContext Requests = new AllianceRequestsContext();
		public readonly AllianceInvitesContext Invites = new AllianceInvitesContext();

		IContext _currentTab;

		public readonly IntProperty TabIndex = new IntProperty();

		protected override void Initialize(UserReadContext user)
		{
			CheckEmptyState();
			TabIndex.OnChange += TabIndexOnChange;
			TitleText.SetLocalizedValue("forms-candidates-headerTitle");
			RequestsTabName.SetLocalizedValue("forms-candidates-requestsTabName");
			InvitesTabName.SetLocalizedValue("forms-candidates-invitesTabName");
			if (!AppModel.IsActive)
				MarkAsDirty();
		}

		protected override void Refresh(UserReadContext user)
		{
			// Refresh stops with an exception when the app is active but static data has not been
			// loaded.
			if (AppModel.IsActive && StaticData.Current == null)
			{
				throw new InvalidOperationException("Cannot init AllianceCandidates without StaticData");
			}
			CheckEmptyState();
			var i = (int)CurrentState.TabToOpen;
			// If the index already matches, the handler is called directly, so the current tab is
			// still disabled and enabled again on every refresh.
			if (i != TabIndex)
				TabIndex.Set(i);
			else
				TabIndexOnChange();
		}

		void TabIndexOnChange()
		{
			// Any index other than 0 or 1 throws, after the previous tab has already been
			// disabled.
			var tab = (Tab)TabIndex.Value;
			CurrentState.TabToOpen = tab;
			if(_currentTab != null)
				_currentTab.Disable();

			switch (tab)
			{
				case Tab.Requests:
					_currentTab = Requests;
					break;
				case Tab.Invites:
					_currentTab = Invites;
					break;
				default:
					throw new InvalidOperationException("Tab doesn't exists");
			}
			if(_currentTab != null)
				_currentTab.Enable();
		}

		protected override void EnableChildren()
		{
			if(_currentTab != null)
				_currentTab.Enable();
		}

		protected override void DisableChildren()
		{
			if (_currentTab != null) 
				_currentTab.Disable();
		}

		public enum Tab
		{
			Requests = 0,
			Invites
		}

		public class State
		{
			public Tab TabToOpen;
		}
	}
}

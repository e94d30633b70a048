/*
 * Drives the science-center form, which has two tabs: the center building's info and the
 * technology tree. Initialize finds the user's science-center building and binds it to the info
 * tab. Refresh chooses which tab is shown. OnEnabled and OnDisabled carry the tab and the
 * scroll-to-top flag through the form's State between openings.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Shop;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Technologies;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.TechInfo;
using UnityEngine;

namespace Assets.ViewModel.Base.Forms.ScientificCenter
{
	public class ScientificCenterContext : FormContext<ScientificCenterContext.State>
	{
		/// <summary>
		/// Type id used both to look up the building and to ask QuestsUtils whether a quest targets
		/// it.
		/// </summary>
		private const int ScienceCenterTypeId = 127;

		public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext(false);
		public readonly TabsContext Tabs;
		public readonly TechTreeContext TechTree;
        
		public ScientificCenterContext() : this(new TechTreeContext())
		{
		}

		public ScientificCenterContext(TechTreeContext techTreeContext)
		{
			TechTree = techTreeContext;
			// The array order must match the Tab enum, because Refresh casts a Tab to Tabs.Index
			// and OnDisabled casts it back: Info is 0 for BuildingInfo and TechTree is 1.
			Tabs = new TabsContext(new IContext[] {BuildingInfo, TechTree});
		}

		protected override void Initialize(UserReadContext user)
		{
			SceneObject so = user.Sector.GetBuildingByType(ScienceCenterTypeId, 0);
			// Without the building the info tab has nothing to bind, so initialization stops with
			// an exception.
			if (so == null)
				throw new System.NullReferenceException("ScientificCenter SceneObject not found");

			BuildingInfo.Set(new UserRef<SceneObject>(user, so), null);
			HelpText.Set("controls-wizardPopup-techTreeAssistantOnly");
			TitleText.SetLocalizedValue("forms-scientificCenter-header");
		}

		protected override void Refresh(UserReadContext user)
		{
			if (AppModel.IsActive && StaticData.Current == null)
				throw new System.InvalidOperationException("Cannot init ScientificCenter without StaticData");

			CheckEmptyState();

			// A quest that targets this building forces the Info tab; otherwise the tab saved in
			// the state on the last close is reopened.
			Tab tab = QuestsUtils.CheckTargetBuilding(user, ScienceCenterTypeId) ? Tab.Info : CurrentState.TabToOpen;

			Tabs.Index = (int) tab;
		}

		protected override void OnEnabled()
		{
			// With no state yet, the tree opens scrolled to the top.
			TechTree.IsScrollTop.Set(CurrentState == null || CurrentState.ScrollTop);
		}

		protected override void OnDisabled()
		{
			// Cleared on close, so the next OnEnabled passes false to IsScrollTop unless ScrollTop
			// is set again. The current tab is saved for the next Refresh.
			CurrentState.ScrollTop = false;
			CurrentState.TabToOpen = (Tab) Tabs.Index;
		}

		public class State
		{
			public Tab TabToOpen;
			public bool ScrollTop;
		}

		public enum Tab
		{
			Info,
			TechTree
		}
	}
}

/*
 * Hero info form with three tabs: inventory, skills and profile. It restores the last opened tab
 * from its State on Initialize and writes it back on OnDisabled. Each tab change swaps the help
 * text.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.Obelisk;
using Assets.ViewModel.Base.Forms.UserInfo;
using AppModel = Assets.Model.Base.AppModel;
using AppViewModel = Assets.ViewModel.Base.AppViewModel;
namespace Assets.ViewModel.Nords.Forms.UserInfo
{
	public class NordsUserInfoContext : FormContext<NordsUserInfoContext.State>
	{
		public readonly TabsContext Tabs;

		public readonly CharacterInventoryContext CharacterInventory = new CharacterInventoryContext();

		public NordsUserInfoContext()
		{
			// The tab order must match the Tab enum values, because Tabs.Index is cast to and from
			// Tab.
			Tabs = new TabsContext(CharacterInventory, new NordsSkillsContext(), new NordsUserProfileContext());
			Tabs.OnTabIndexChange += OnTabIndexChange;
		}

		protected override void Initialize(UserReadContext user)
		{
			CheckEmptyState();
			TitleText.SetLocalizedValue("forms-currentUserInfo-title");
			// Setting the index here may raise OnTabIndexChange, which updates the help text for
			// the restored tab.
			Tabs.Index = (int)CurrentState.TabToOpen;
			CharacterInventory.Set(user, AppModel.UserId);
		}

		protected override void OnDisabled()
		{
			CurrentState.TabToOpen = (Tab)Tabs.Index;
		}

		/// <summary>
		/// An index outside the enum leaves the help text unchanged.
		/// </summary>
		private void OnTabIndexChange()
		{
			switch ((Tab)Tabs.Index)
			{
				case Tab.Inventory:
					HelpText.Set("forms-formHero_helpEquipment");
					break;
				case Tab.Skills:
					HelpText.Set("forms-formHero_helpSkills");
					break;
				case Tab.Profile:
					HelpText.Set("controls-wizardPopup-userInfoAssistantOnly");
					break;
			}
		}

		public enum Tab
		{
			Inventory,
			Skills,
			Profile,
		}

		/// <summary>
		/// The parameterless constructor opens the Inventory tab by default.
		/// </summary>
		public class State
		{
			public Tab TabToOpen;

			public State() : this(Tab.Inventory)
			{
			}

			public State(Tab tab)
			{
				TabToOpen = tab;
			}
		}
	}
}

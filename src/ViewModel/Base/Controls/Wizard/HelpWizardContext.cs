/*
 * Runs a help walkthrough bound to one quest state: the quest info form, then the settings form
 * and its help tab, and finally the quests navigation once the quest completes. A step is chosen
 * by setting Step and calling ScheduleStep, which builds the popup Parameters and passes the step
 * to the wizard UI manager. Form open and close events in RefreshByFormsState move the flow
 * forward using LastOpenedForm, LastClosedForm and ExpectedForm. Opening any form other than
 * ExpectedForm, or entering the global map, ends the wizard through DisableWizard. Quest state
 * changes reach Refresh through the subscription made in Subscribe.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Popups;
using UnityEngine;


namespace Assets.ViewModel.Base.Controls.Wizard {
	public class HelpWizardContext : BaseWizardContext {
		#region constructors
		/// <summary>
		/// ExpectedForm starts as QuestInfoForm so that the quest info form can open without ending
		/// the wizard; with Step None, ScheduleStep does nothing until a step is set.
		/// </summary>
		public HelpWizardContext() {
			ExpectedForm = FormType.QuestInfoForm;

			Step = WizardStep.None;
			PrevStep = WizardStep.None;
		}
		#endregion

		#region public members
		/// <summary>
		/// A quest that is already completed ends the wizard at once; otherwise Step becomes
		/// QuestInfo, and the popup is scheduled on the next Refresh.
		/// </summary>
		public override void SetQuestState(UserReadContext user, UserRef<QuestState> state){
			RefState = state;

			if (GetQuestState(user).StateId == QuestStateId.Completed){
				DisableWizard();
			}else{
				Step = WizardStep.QuestInfo;
			}
		}
		#endregion

		#region protected members
		protected override void Subscribe(UserReadContext user){
			Subscriber.Enable<QuestState>(user.Quests.QuestStateChanged);
		}


		protected override void Refresh(UserReadContext user){
			// RefState is checked first because GetQuestState reads through it; on completion only
			// Step changes here, and its popup is shown later by RefreshBySectorState.
			if (!RefState.IsNull && GetQuestState(user).StateId == QuestStateId.Completed){
				Step = WizardStep.SectorNavigationQuests;
				AppViewModel.Wizard.ClosePopup();
			}else{
				ScheduleStep();
			}
		}

		protected override void RefreshBySectorState(bool mode){
			// Only the SectorNavigationQuests step is re-applied on sector entry, and only while
			// the wizard is still enabled.
			if (!mode || !Enabled){
				return;
			}

			if (Step == WizardStep.SectorNavigationQuests){
				SetWizardStep(Step);
			}
		}

		protected override void RefreshByGlobalMapState(bool mode){
			if (mode){
				DisableWizard();
			}
		}

		protected override void RefreshByFormsState(IFormState state){
			// Example: after SetWizardInitialStep sets ExpectedForm to SettingsForm, opening
			// QuestsForm ends the wizard, while opening SettingsForm falls through to the switch.
			if (state.IsOpened && state.Type != ExpectedForm){
				DisableWizard();
				return;
			}

			switch (state.Type){
				case FormType.SettingsForm:
					if (state.IsOpened){
						LastOpenedForm = FormType.SettingsForm;

						// The help tab step follows only when settings opens right after the quest
						// info form closed.
						if (LastClosedForm == FormType.QuestInfoForm){
							AppViewModel.Wizard.ClosePopup();

							SetWizardStep(WizardStep.HelpTab);
						}
					}else{
						LastClosedForm = FormType.SettingsForm;

						// Closing settings before the quest is completed abandons the walkthrough.
						if (GetQuestState(RefState).StateId != QuestStateId.Completed){
							DisableWizard();
						}
					}

					break;
				case FormType.QuestsForm:
					if (state.IsOpened){
						LastOpenedForm = FormType.QuestsForm;
					}else{
						LastClosedForm = FormType.QuestsForm;
					}

					break;
				case FormType.QuestInfoForm:
					if (state.IsOpened){
						LastOpenedForm = FormType.QuestInfoForm;
					}else{
						// Closing quest info is accepted only on the SectorNavigationSettings
						// step; LastClosedForm is recorded afterwards so that the next settings
						// open can find it.
						if (Step != WizardStep.SectorNavigationSettings){
							DisableWizard();
							return;
						}

						AppViewModel.Wizard.ClosePopup();
						RefreshWizard();

						LastClosedForm = FormType.QuestInfoForm;
					}

					break;
			}
		}
		#endregion

		#region private members
		public override void RefreshWizard(){
			MarkAsDirty();
		}

		private void DisableWizard(){
			// Puts ExpectedForm back to the constructor's value before signalling the end.
			ExpectedForm = FormType.QuestInfoForm;
			RaiseOnFinished();
		}

		public override void SetWizardStep(WizardStep step){
			Step = step;

			ScheduleStep();
		}

		/// <summary>
		/// Sets the step without scheduling it; the empty text leaves the popup blank until a step
		/// setter fills Parameters.
		/// </summary>
		public override void SetWizardInitialStep(){
			Parameters = new WizardPopupParams{
				Text = string.Empty
			};

			ExpectedForm = FormType.SettingsForm;
			Step = WizardStep.SectorNavigationSettings;
		}

		private void ScheduleStep(){
			// Step values without a case here, including None, show nothing.
			switch (Step){
				case WizardStep.SectorNavigationQuests:
					SetQuestsStep();

					break;
				case WizardStep.QuestInfo:
					SetQuestInfoStep();

					break;
				case WizardStep.SectorNavigationSettings:
					SetSectorNavigationSettingsStep();

					break;
				case WizardStep.HelpTab:
					SetHelpTabStep();

					break;
			}
		}


		private void SetQuestInfoStep(){
			Parameters = new WizardPopupParams{
				ShowNavigation = true,
				NavArrowType = WizardPopupContext.ArrowType.Top,
				Text = string.Empty
			};

			AppViewModel.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
		}

		private void SetSectorNavigationSettingsStep(){
			Parameters = new WizardPopupParams{
				ShowNavigation = true,
				NavArrowType = WizardPopupContext.ArrowType.Top,
				Text = string.Empty
			};

			AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationSettings);
		}


		private void SetHelpTabStep(){
			Parameters = new WizardPopupParams{
				ShowNavigation = true,
				NavArrowType = WizardPopupContext.ArrowType.Right,
				Text = string.Empty
			};

			AppViewModel.Wizard.UImanager.SetStep(WizardStep.HelpTab);
		}

		private void SetQuestsStep(){
			Parameters = new WizardPopupParams{
				ShowNavigation = true,
				NavArrowType = WizardPopupContext.ArrowType.Right,
				Text = string.Empty
			};


			AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);

			// With ExpectedForm set to None, opening any form from now on ends the wizard.
			ExpectedForm = FormType.None;
		}
		#endregion
	}
}

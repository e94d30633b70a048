/*
 * Runs the introductory tutorial across quest prototypes 200102 and 200103. It moves the camera to
 * a target building and opens its info form, prompts a construction boost, and then leads to the
 * quest reward, a recommended quest and an outro. CheckWizardState chooses the quest and the
 * starting step from the saved quest state. ScheduleStep turns each Step into popup Parameters and
 * a UI manager step. Most popups carry a WizardCallback that sets the next Step and schedules it,
 * so the flow advances as the player acts. Form events are recorded in LastOpenedForm and
 * LastClosedForm, which later steps read to avoid reopening forms.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.Quests;
using Assets.ViewModel.Base.Popups;
using UnityEngine;


namespace Assets.ViewModel.Base.Controls.Wizard {
	public class IntroWizardContext : BaseWizardContext {
		#region fields
		/// <summary>
		/// Id of the building that the sector step focuses and opens; -1 when no sector building
		/// matches the quest's target type.
		/// </summary>
		private long _buildingId;
		/// <summary>
		/// Prototype of the quest being followed; comparing it with 200102 picks the popup text,
		/// shade and sound, and decides whether SwitchQuest runs after the reward.
		/// </summary>
		private long _questPrototype;
		#endregion

		#region constructors
		public IntroWizardContext(){
			// ResetWizard is sealed, so this call runs this class's version even from the
			// constructor.
			ResetWizard();
		}
		#endregion

		#region protected members
		protected override void Initialize(UserReadContext user){
			// CheckWizardState runs first so that RefState and Step are set before the
			// initial-step call.
			CheckWizardState(user);
			SetWizardInitialStep();
		}

		protected override void Subscribe(UserReadContext user){
			Subscriber.Enable<QuestState>(user.Quests.QuestStateChanged);
		}

		protected override void Refresh(UserReadContext user){
			// While waiting on quests navigation after the building info form closed, quest
			// changes are ignored.
			if (Step == WizardStep.SectorNavigationQuests && LastClosedForm == FormType.BuildingInfoForm){
				return;
			}

			var currentState = GetQuestState(user);

			if (currentState == null){
				return;
			}

			// LastSetStep is written by the step setters, so a step already on screen is not
			// rebuilt on every quest change until the quest completes.
			if (LastSetStep == Step &&
				currentState.StateId != QuestStateId.Completed){
				return;
			}

			if (currentState.StateId == QuestStateId.Completed){
				// Completing the quest during a boost step: for 200102 the pending popup callback
				// runs; otherwise the wizard jumps to quests navigation and hides the action
				// panel.
				if (Step == WizardStep.BuildingInfoBoost ||
					Step == WizardStep.SectorActionPanelBoost){
					if (currentState.PrototypeId == 200102){
						Parameters.WizardCallback();
					}else {
						Step = WizardStep.SectorNavigationQuests;
						Parameters.WizardCallback = null;
						ScheduleStep();
						AppViewModel.Wizard.RequestActionPanelState(false);
					}
				}
			}

			// Every path past the early returns ends by scheduling the current step, including the
			// branch above that has just scheduled it.
			ScheduleStep();
		}

		public override void RefreshWizard(){
			MarkAsDirty();
		}

		public sealed override void ResetWizard(){
			Step = WizardStep.None;
			PrevStep = WizardStep.None;

			LastOpenedForm = FormType.None;
			LastClosedForm = FormType.None;
		}

		private void DisableWizard(){
			ExpectedForm = FormType.None;
			RaiseOnFinished();
		}

		protected override void RefreshByFormsState(IFormState state){
			// Once the outro is showing, opening any form ends the wizard.
			if (state.IsOpened && Step == WizardStep.Outro){
				DisableWizard();
				return;
			}

			switch (state.Type){
				case FormType.BuildingInfoForm:
					if (state.IsOpened){
						LastOpenedForm = FormType.BuildingInfoForm;

						// The SectorStep callback sets Step to OpenedBuildingInfo before it opens
						// this form, so the scheduling here lands on SetBuildStep.
						ScheduleStep();
					}else {
						LastClosedForm = FormType.BuildingInfoForm;
					}

					break;
				case FormType.QuestsForm:
					if (state.IsOpened){
						LastOpenedForm = FormType.QuestsForm;
					} else {
						LastClosedForm = FormType.QuestsForm;
					}
					break;
				case FormType.QuestInfoForm:
					if (state.IsOpened){
						LastOpenedForm = FormType.QuestInfoForm;
					} else {
						LastClosedForm = FormType.QuestInfoForm;
					}
					break;
			}
		}

		protected override void RefreshByGlobalMapState(bool mode){
			// The global map ends the wizard only on the quests navigation step.
			if (mode && Step == WizardStep.SectorNavigationQuests){
				DisableWizard();
			}
		}
		#endregion

		public void CheckWizardState(UserReadContext user){
			// Prefers 200102 and falls back to 200103; RefState is rebound each time, so it refers
			// to the quest looked up last, and with neither quest present Step keeps its reset
			// value.
			QuestState state = user.Quests.GetStateByPrototype(200102);
			RefState = new UserRef<QuestState>(user, state);
			if (state != null){
				SetStateByQuest(user, 200102, state);
			}else {
				state = user.Quests.GetStateByPrototype(200103);
				RefState = new UserRef<QuestState>(user, state);
				if (state != null){
					SetStateByQuest(user, 200103, state);
				}
			}
		}

		/// <summary>
		/// Example: 200102 in progress with a building under construction gives
		/// SectorActionPanelBoost; 200103 in progress with nothing under construction gives
		/// SectorNavigationQuests and picks a target building; a completed quest gives
		/// SectorNavigationQuests.
		/// </summary>
		private void SetStateByQuest(UserReadContext user, int quest, QuestState state){
			_questPrototype = state.PrototypeId;
			if (state.StateId != QuestStateId.Completed){
				var underConstruction = user.Sector.GetBuildingInConstructionProgress(true);
				if (underConstruction.Length > 0){
					Step = quest == 200102
						? WizardStep.SectorActionPanelBoost : WizardStep.BuildingInfoBoost;
				}else {
					Step = quest == 200102 ? WizardStep.SectorBuilding
						: WizardStep.SectorNavigationQuests;
					SetTargetBuildingId(user);
				}
			} else {
				Step = WizardStep.SectorNavigationQuests;
			}
		}

		private void SetTargetBuildingId(UserReadContext user){
			// The target type comes from the building named in the first completion entry of the
			// current quest state, and the first sector building of that type is used.
			SceneObjectType sot = StaticData.GetObjectType(GetQuestState(user).Completions[0].ByBuilding.SotId);
			SceneObject building = user.Sector.Buildings.FirstOrDefault(b => b.TypeId == sot.Id);
			if (building != null){
				_buildingId = building.Id;
			}else {
				_buildingId = -1;
			}
		}

		private void ScheduleStep(){
			switch (Step){
				case WizardStep.SectorBuilding:
					SetSectorStep();

					break;
				case WizardStep.OpenedBuildingInfo:
					SetBuildStep();

					break;
				case WizardStep.SectorActionPanelBoost:
					SetActionPanelStep();

					break;
				case WizardStep.BuildingInfoBoost:
					SetBoostStep();

					break;
				case WizardStep.SectorNavigationQuests:
					SetQuestStep();

					break;
				case WizardStep.Reward:
					SetRewardStep();

					break;
				case WizardStep.PreRecommendedQuest:
					SetPreRecommendedQuestStep();

					break;
				case WizardStep.RecommendedQuest:
					SetRecommendedQuestStep();

					break;
				case WizardStep.QuestInfo:
					SetQuestInfoStep();

					break;
				case WizardStep.Outro:
					// The outro closes the open forms, and its callback moves the flow on to
					// FinalStep.
					AppViewModel.Forms.Close();

					SetParamters(new WizardPopupParams {
						WizardCallback = () => {
							Step = WizardStep.FinalStep;

							PrevStep = WizardStep.QuestInfo;
							ScheduleStep();
						},
						ShowClickableBlocker = true,
						ShowFullShade = true,
						ShowNavigation = true,
						ShowAssistant = true,
						ShowNextButton = true,
						NavArrowType = WizardPopupContext.ArrowType.Right,
						NeedPlaySound = true,
						Text = Localizer.Instance.Localize("controls-wizardPopup-outro"),
						Track = "sfm_4_outro_asset"
					});

					// The outro reuses the UI manager's SectorNavigationQuests step.
					AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);

					break;
			}
		}

		/// <summary>
		/// Rebinds RefState to quest 200103 after the 200102 reward; if that quest has no state,
		/// _questPrototype keeps its old value.
		/// </summary>
		private void SwitchQuest(UserReadContext user){
			QuestState state = user.Quests.GetStateByPrototype(200103);
			RefState = new UserRef<QuestState>(user, state);
			if (state != null){
				_questPrototype = state.PrototypeId;
				// After switching to quest 200103, the target building id is found by
				// SetTargetBuildingId.
				SetTargetBuildingId(user);
			}
		}

		private void SetParamters(WizardPopupParams parameters){
			Parameters = parameters;
		}

		private void RefreshPoup(){
			AppViewModel.Wizard.RefreshPopup();
		}

		public override void SetWizardStep(WizardStep step){
			Step = step;

			ScheduleStep();
		}

		private void SetQuestInfoStep(){
			// The callback loops back to SectorBuilding, so after a quest switch the building
			// steps run again for 200103.
			SetParamters(new WizardPopupParams {
				WizardCallback = () => {
					PrevStep = WizardStep.QuestInfo;
					Step = WizardStep.SectorBuilding;
					ScheduleStep();
				},
				LockUi = true,
				ShadeUi = true,
				EnableSelectionArea = true,
				ShowNavigation = true,
				ResetShadeAfterClick = true,
				ShowSkipButton = true,
				NavArrowType = WizardPopupContext.ArrowType.Top,
				Text = string.Empty
			});
			AppViewModel.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
		}
		private void SetSectorStep(){
			// Forms are closed synchronously so that none is open when the camera moves.
			AppViewModel.Forms.CloseSync();

			SetParamters(new WizardPopupParams {
				WizardCallback = () => {
					Step = WizardStep.OpenedBuildingInfo;

					UserRef<SceneObject> buildingRef;
					using (var user = AppModel.ReadUser()){
						var building = user.Sector.GetBuilding(_buildingId);
						buildingRef = UserRef.Make(user, building);

					}
					AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(buildingRef));
				},
				LockUi = true,
				ShadeUi = true,
				ShowFullShade = _questPrototype == 200102,
				EnableSelectionArea = true,
				ShowNavigation = true,
				ShowAssistant = _questPrototype == 200102,
				ShowNextButton = true,
				ResetSelectionAreaAfterClick = true,
				ShowSkipButton = true,
				NavArrowType = WizardPopupContext.ArrowType.Top,
				NeedPlaySound = _questPrototype == 200102,
				Text = _questPrototype == 200102
					? Localizer.Instance.Localize("controls-wizardPopup-startBuild") : string.Empty,
				Track = "sfm_5_startBuild_asset"
			});

			AppViewModel.MainScene.Context.Sector.MoveToBuilding(_buildingId);
		}

		private void SetBuildStep(){
			PrevStep = Step;
			// Step moves straight to the boost step that fits the quest, but it is not scheduled
			// here; the boost popup appears when ScheduleStep next runs, for example from Refresh.
			int questId = GetQuestState(RefState).PrototypeId;
			Step = questId == 200102
					? WizardStep.SectorActionPanelBoost : WizardStep.BuildingInfoBoost;

			SetParamters(new WizardPopupParams
			{
				LockUi = true,
				ShadeUi = true,
				EnableSelectionArea = true,
				ShowNavigation = true,
				ResetShadeAfterClick = true,
				ResetSelectionAreaAfterClick = true,
				ShowSkipButton = true,
				NavArrowType = WizardPopupContext.ArrowType.Top,
				Text = string.Empty
			});

			AppViewModel.Wizard.UImanager.SetStep(WizardStep.OpenedBuildingInfo);
		}

		private void SetBoostStep(){
			// Recording the step lets Refresh skip rebuilding this popup until the quest
			// completes.
			LastSetStep = Step;

			SetParamters(new WizardPopupParams {
				WizardCallback = () => {
					// Step is set before scheduling, and the building info form is closed only
					// after the quests step has been shown.
					PrevStep = Step;
					Step = WizardStep.SectorNavigationQuests;

					ScheduleStep();

					AppViewModel.Forms.CloseSync();
				},
				LockUi = true,
				ShadeUi = true,
				ShowFullShade = true,
				EnableSelectionArea = true,
				ShowNavigation = true,
				ShowAssistant = true,
				ShowNextButton = true,
				ShowSkipButton = true,
				ResetShadeAfterClick = true,
				ResetSelectionAreaAfterClick = true,
				NavArrowType = WizardPopupContext.ArrowType.Top,
				NeedPlaySound = true,
				Text = Localizer.Instance
					.Localize("controls-wizardPopup-boostBuildFromBuildingInfo"),
				Track = "sfm_6_boostBuildFromBuildingInfo_asset"
			});
			AppViewModel.Wizard.UImanager.SetStep(WizardStep.BuildingInfoBoost);

			// With no recorded form opening, for example when resuming through CheckWizardState,
			// the info form is opened for the first building still under construction.
			if (LastOpenedForm == FormType.None){
				UserRef<SceneObject> buildingRef;
				using (var user = AppModel.ReadUser()){
					SceneObject[] underConstruction = user.Sector.GetBuildingInConstructionProgress(true);

					buildingRef = UserRef.Make(user, underConstruction[0]);
				}
				AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(buildingRef));
			}
		}
		private void SetActionPanelStep(){
			LastSetStep = Step;

			// Closes forms and, after the popup is set up, asks for the action panel so the boost
			// can be bought there.
			AppViewModel.Forms.Close();

			SetParamters(new WizardPopupParams {
				WizardCallback = () => {
					// Step is set before the purchase, so the ScheduleStep in the success
					// continuation shows quests navigation; the boost targets the building of the
					// first worker.
					Step = WizardStep.SectorNavigationQuests;

					UserRef<SceneObject> buildingRef;
					using (var user = AppModel.ReadUser()){
						WorkerInfo worker = user.Workers.Workers[0];
						buildingRef = new UserRef<SceneObject>(user, worker.BuildingObject);
					}

					new BuyBuildingBoostCmd(buildingRef).IfOk(cmd => {
						RefreshPoup();

						// Clearing the callback keeps Refresh from running the purchase again when
						// the quest completes.
						Parameters.WizardCallback = null;
						ScheduleStep();

						AppViewModel.Wizard.RequestActionPanelState(false);
					}).Execute();
				},
				LockUi = true,
				ShadeUi = true,
				ShowFullShade = true,
				EnableSelectionArea = true,
				ShowNavigation = true,
				ShowAssistant = true,
				ShowNextButton = true,
				ShowSkipButton = true,
				NavArrowType = WizardPopupContext.ArrowType.Top,
				NeedPlaySound = true,
				Text = Localizer.Instance
					.Localize("controls-wizardPopup-boostBuildFromActionPanel"),
				Track = "sfm_7_boostBuildFromActionPanel_asset"
			});

			AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorActionPanelBoost);

			AppViewModel.Wizard.RequestActionPanelState(true);
		}

		private void SetQuestStep(){
			SetParamters(new WizardPopupParams {
				WizardCallback = () => {
					Step = WizardStep.Reward;

					ScheduleStep();
				},
				LockUi = true,
				ShadeUi = true,
				ShowFullShade = true,
				EnableSelectionArea = true,
				ShowNavigation = true,
				ShowAssistant = true,
				ShowNextButton = true,
				ShowSkipButton = true,
				ResetShadeAfterClick = true,
				ResetSelectionAreaAfterClick = true,
				NavArrowType = WizardPopupContext.ArrowType.Right,
				NeedPlaySound = true,
				Text = Localizer.Instance.Localize("controls-wizardPopup-questFinishedGetReward"),
				Track = "sfm_8_questFinishedGetReward_asset"
			});

			// With ExpectedForm set to None, no particular form is awaited from this step on.
			ExpectedForm = FormType.None;
			AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
		}
		private void SetRewardStep(){
			LastSetStep = Step;

			SetParamters(new WizardPopupParams {
				WizardCallback = () => {
					// After the 200102 reward the flow switches to 200103; if that quest is
					// already completed the outro follows, otherwise the recommended quest steps
					// do.
					using (var user = AppModel.ReadUser()){
						if (_questPrototype == 200102){
							SwitchQuest(user);
						}
						QuestState state = GetQuestState(user);
						if (state != null && state.PrototypeId == 200103 && state.StateId == QuestStateId.Completed){
							SetWizardStep(WizardStep.Outro);
						}else {
							SetWizardStep(WizardStep.PreRecommendedQuest);
						}
					}
				},
				LockUi = true,
				ShadeUi = true,
				EnableSelectionArea = true,
				ShowNavigation = true,
				ShowSkipButton = true,
				ResetShadeAfterClick = true,
				ResetSelectionAreaAfterClick = true,
				NavArrowType = WizardPopupContext.ArrowType.Top,
				Text = string.Empty
			});
			AppViewModel.Wizard.UImanager.SetStep(WizardStep.Reward);
		}
		private void SetRecommendedQuestStep(){
			LastSetStep = Step;

			SetParamters(new WizardPopupParams {
				WizardCallback = () => {
					Step = WizardStep.QuestInfo;

					ScheduleStep();
				},
				LockUi = true,
				ShadeUi = true,
				EnableSelectionArea = true,
				ShowNavigation = true,
				ShowSkipButton = true,
				Text = string.Empty
			});
			AppViewModel.Wizard.UImanager.SetStep(WizardStep.RecommendedQuest);

			// The quests form is opened only when it was not the last form opened, so an open one
			// is not opened again.
			if (LastOpenedForm != FormType.QuestsForm){
				AppViewModel.Forms.Open(FormType.QuestsForm, new QuestsContext.State());
			}
		}
		private void SetPreRecommendedQuestStep(){
			LastSetStep = Step;

			// Same route to QuestInfo as the recommended step, but this popup is shown with
			// RefreshPopup and without a UI manager step.
			SetParamters(new WizardPopupParams {
				WizardCallback = () => {
					Step = WizardStep.QuestInfo;

					ScheduleStep();
				},
				LockUi = true,
				ShadeUi = true,
				ShowFullShade = true,
				EnableSelectionArea = true,
				ShowNavigation = true,
				ShowAssistant = true,
				ShowNextButton = true,
				ShowSkipButton = true,
				NeedPlaySound = true,
				Text = Localizer.Instance.Localize("controls-wizardPopup-recommendedQuest"),
				Track = "sfm_9_recommendedQuest_asset"
			});

			if (LastOpenedForm != FormType.QuestsForm){
				AppViewModel.Forms.Open(FormType.QuestsForm, new QuestsContext.State());
			}
			AppViewModel.Wizard.RefreshPopup();
		}
	}
}

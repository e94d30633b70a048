/*
 * Guides the player to a hospital building on the sector, then shows assistant popups about the
 * hospital and its upgrade. SetWizardInitialStep starts at the SectorBuilding step and expects the
 * hospital form. Refresh and SetWizardStep both go through ScheduleStep, which builds the popup
 * Parameters for the current step and refreshes the popup. Entering the global map ends the
 * wizard, and so does entering the sector view on any step other than SectorBuilding.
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
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Popups;
using UnityEngine;


namespace Assets.ViewModel.Base.Controls.Wizard {
	public class HospitalWizardContext : BaseWizardContext {
		#region constructors
		public HospitalWizardContext(){
			Step = WizardStep.None;
			PrevStep = WizardStep.None;
		}
		#endregion

		#region protected members
		protected override void Refresh(UserReadContext user){
			ScheduleStep();
		}

		protected override void RefreshBySectorState(bool mode){
			// The sector view is allowed only while the wizard is still pointing at the building
			// in the sector.
			if (mode && Step != WizardStep.SectorBuilding){
				DisableWizard();
			}
		}

		protected override void RefreshByGlobalMapState(bool mode){
			if (mode){
				DisableWizard();
			}
		}
		#endregion

		#region private members
		public override void RefreshWizard(){
			MarkAsDirty();
		}

		private void DisableWizard(){
			// Clears ExpectedForm so that no form is awaited once the wizard has finished.
			ExpectedForm = FormType.None;
			RaiseOnFinished();
		}

		public override void SetWizardStep(WizardStep step){
			Step = step;

			ScheduleStep();
		}
		/// <summary>
		/// Sets the step without scheduling it; the first popup appears when Refresh or
		/// SetWizardStep next runs ScheduleStep.
		/// </summary>
		public override void SetWizardInitialStep(){
			Parameters = new WizardPopupParams{
				Text = string.Empty
			};

			ExpectedForm = FormType.HospitalForm;
			Step = WizardStep.SectorBuilding;
		}

		private void ScheduleStep(){
			// Steps without a case here are ignored.
			switch (Step){
				case WizardStep.SectorBuilding:
					SetSectorStep();

					break;
				case WizardStep.Hospital:
					SetHospitalStep();

					break;
				case WizardStep.HospitalUpgradeInfo:
					SetHospitalUpgradeInfoStep();

					break;
			}
		}

		private void SetSectorStep(){
			Parameters = new WizardPopupParams{
				Text = string.Empty
			};

			// The popup is refreshed with empty text before the camera moves.
			AppViewModel.Wizard.RefreshPopup();

			SceneObject building;
			// Only the building reference leaves the read block; when GetBuildings(152, 0) returns
			// nothing, the camera stays where it is.
			using (var user = AppModel.ReadUser()){
				building = user.Sector.GetBuildings(
					152, 0).FirstOrDefault();
			}

			if (building != null){
				AppViewModel.MainScene.Context.Sector.MoveToBuilding(building.Id);
			}
		}

		/// <summary>
		/// Full shade and a next button; the step that follows is set by SetWizardStep from outside
		/// this class.
		/// </summary>
		private void SetHospitalStep(){
			Parameters = new WizardPopupParams{
				ShowFullShade = true,
				ShowClickableBlocker = true,
				ShowAssistanAfterContinue = true,
				ShowFullShadeAfterContinue = true,
				ShowAssistant = true,
				ShowNextButton = true,
				NeedPlaySound = true,
				Text = Localizer.Instance.Localize("controls-wizardPopup-hospital"),
				Track = "sfm_25_blackMarketHospital_asset"
			};

			AppViewModel.Wizard.RefreshPopup();
		}

		/// <summary>
		/// Ends with a close button rather than a next button, so this popup is the last one shown
		/// by this class.
		/// </summary>
		private void SetHospitalUpgradeInfoStep(){
			Parameters = new WizardPopupParams{
				ShowFullShade = true,
				ShowClickableBlocker2 = true,
				ShowAssistant = true,
				ShowCloseButton = true,
				NeedPlaySound = true,
				Text = Localizer.Instance.Localize("controls-wizardPopup-hospitalUpgradeInfo"),
				Track = "hospitalUpgradeInfo_asset"
			};

			AppViewModel.Wizard.RefreshPopup();
		}
		#endregion
	}
}

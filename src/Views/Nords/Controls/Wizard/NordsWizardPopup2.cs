/*
 * Wizard popup that sets the context's Intro flag when the active wizard step is listed in
 * IntroSteps.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Assets.ViewModel.Base;
using Assets.ViewModel.Nords.Popups;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Controls.Wizard;


namespace Assets.Views.Nords.Controls.Wizard
{
	public class NordsWizardPopup2 : Popup<NordsWizardPopupContext2>
	{
		[WizardEnumsHelpers.WizardStepIdAsInt]
		public List<int> IntroSteps;

		public override PopupType Type
		{
			get { return PopupType.WizardPopup2; }
		}

		protected override void OnEnabled()
		{
			base.OnEnabled();

			StartCoroutine(CheckStep());
		}

		private IEnumerator CheckStep()
		{
			// Waits one frame after enabling before reading the active step, then sets Intro and
			// has the context set its text.
			yield return null;

			Context.Intro.Set(IntroSteps.Contains(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId));
			Context.SetText();
		}
	}
}

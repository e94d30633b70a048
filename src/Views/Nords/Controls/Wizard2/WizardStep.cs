/*
 * A serializable wizard step. On activation it shows its UI state either as a separate popup
 * (AlternativeMod) or in the wizard manager's popup, and on deactivation it closes both. Incoming
 * events are checked against Conditions in order; the first match deactivates the step and yields
 * the id at the same index in NextSteps. Cancel and finish matches are only reported back. Active
 * stops a second activation or deactivation from running again.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2
{
	[System.Serializable]
	public class WizardStep
	{
		public int Id;
		[SerializeField] public WizardStepUIState State;
		[SerializeField] protected WizardCondition.Root CancelCondition;
		[SerializeField] protected WizardCondition.Root FinishCondition;
		[SerializeField] protected List<WizardCondition.Root> Conditions;
		/// <summary>
		/// Parallel to Conditions: NextSteps[i] is the target when Conditions[i] matches, so both
		/// lists need the same length and order.
		/// </summary>
		[SerializeField] protected List<int> NextSteps;
		public bool Active { get; private set; }

		public int UniqueStepId { get; set; }

		internal bool TryJumpToNextStep(WizardManager2.Event wizardEvent, out int nextStepId)
		{
			for (var i = 0; i < Conditions.Count; i++)
			{
				if (!wizardEvent.AppliesTo(Conditions[i]))
					continue;
				
				Deactivate();
				nextStepId = NextSteps[i];
				return true;
			}

			// With no match the out value is -1 and the step stays active.
			nextStepId = -1;
			return false;
		}

		internal bool TryCancel(WizardManager2.Event wizardEvent)
		{
			return wizardEvent.AppliesTo(CancelCondition);
		}

		internal bool TryFinish(WizardManager2.Event wizardEvent)
		{
			return wizardEvent.AppliesTo(FinishCondition);
		}

		internal string GetSounTrackName()
		{
			// Empty when the step is inactive or has no State, so only an active step supplies a
			// soundtrack.
			return State != null && Active ? State.SounTrack : string.Empty;
		}

		public void Activate()
		{
			if (Active)
				return;

			if (State.AlternativeMod)
			{
				SingletonBehavior<WizardManager2>.Instance.Popup.CloseSync();
				AppViewModel.Popups.OpenSync(PopupType.WizardPopup2, State);
			}
			else
			{
				OpenPopupIfNeed();
			}

			Active = true;
		}

		private void OpenPopupIfNeed()
		{
			// Returns without a popup when every visual or locking flag is off; Close, Next or
			// Skip buttons alone never open it.
			if (!State.ShowArrow && !State.ShowPointer && !State.ShowFullShade &&
				!State.LockUi && !State.ShowBigAssistant && !State.ShowSmallAssistant &&
				!State.ShowPointer && !State.ShowPointingShade)
				return;

			SingletonBehavior<WizardManager2>.Instance.Popup.OpenSync(CopyState());
		}

		private WizardStepUIState CopyState()
		{
			// Builds a new object with localized Text, leaving the serialized State holding its
			// unlocalized key.
			return new WizardStepUIState
			{
				Text = string.IsNullOrEmpty(State.Text) ? string.Empty : Localizer.Instance.Localize(State.Text),
				LockUi = State.LockUi,
				AllowBlockerAcceptClicks = State.AllowBlockerAcceptClicks,
				ShowPointingShade = State.ShowPointingShade,
				ShowPointer = State.ShowPointer,
				ShowFullShade = State.ShowFullShade,
				ShowArrow = State.ShowArrow,
				ShowBigAssistant = State.ShowBigAssistant,
				ShowSmallAssistant = State.ShowSmallAssistant,
				ShowCloseButton = State.ShowCloseButton,
				ShowNextButton = State.ShowNextButton,
				ShowSkipButton = State.ShowSkipButton,
				AlternativeMod = State.AlternativeMod,
				Arrow = State.Arrow,
				ResumePoint = State.ResumePoint,
				SounTrack = State.SounTrack
			};
		}

		public void Deactivate()
		{
			if (!Active)
				return;

			AppViewModel.Popups.CloseSync(PopupType.WizardPopup2);
			SingletonBehavior<WizardManager2>.Instance.Popup.CloseSync();
			Active = false;
		}
	}
}

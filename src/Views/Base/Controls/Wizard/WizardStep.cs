/*
 * Serializable data for one wizard step, plus the logic that shows and hides that step's UI.
 * WizardStepUIState holds the display flags, text and sound track. WizardStep pairs that state
 * with cancel, finish and transition conditions and tracks whether the step is active. Activate
 * opens either the alternative popup through AppViewModel.Popups or the WizardManager's popup, the
 * latter with a localized copy of the state. Deactivate closes both popups.
 */
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Common.Misc.Attributes;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard
{
	[Serializable]
	public class WizardStepUIState
	{
		public string Text;
		public bool LockUi = false;
		public bool AllowBlockerAcceptClicks = false;
		public bool ShowPointingShade = false;
		public bool ShowPointer = false;
		public bool ShowFullShade = false;
		public bool ShowArrow = false;
		public bool ShowBigAssistant = false;
		public bool ShowSmallAssistant = false;
		public bool ShowCloseButton = false;
		public bool ShowNextButton = false;
		public bool ShowSkipButton = false;
		public bool AlternativeMod = false;

		/// <summary>
		/// Stored as an int, with the inspector showing it through the WizardArrowTypes enum.
		/// </summary>
		[EnumForInteger("WizardArrowTypes")]
		public int Arrow;
		public bool ResumePoint = false;

		public string SounTrack;

        public bool ShowExtraText = false;
        public string ExtraText;

		/// <summary>
		/// True when any of six flags is set; ShowArrow, ShowPointer and the button flags alone do
		/// not block the screen.
		/// </summary>
		public bool BlocksScreen
		{
            get
            {
                return LockUi || ShowFullShade || ShowBigAssistant || ShowSmallAssistant || ShowPointingShade || AlternativeMod;
            }
		}
	}

	[Serializable]
	public class WizardStep
	{
		public int Id;
		[SerializeField] public WizardStepUIState State;
		[SerializeField] protected WizardCondition.Root CancelCondition;
		[SerializeField] protected WizardCondition.Root FinishCondition;
		[SerializeField] protected List<WizardCondition.Root> Conditions;
		[SerializeField] protected List<int> NextSteps;

		public bool Active { get; private set; }

        public int UniqueStepId { get; set; }

		/// <summary>
		/// Conditions and NextSteps are parallel lists, so NextSteps needs an entry for each
		/// condition index. For example, with Conditions [A, B] and NextSteps [5, 9], an event that
		/// matches only B deactivates the step and yields 9. If nothing matches, the result is -1
		/// and false.
		/// </summary>
		internal bool TryJumpToNextStep(WizardManager.Event wizardEvent, out int nextStepId)
		{
			for (int i = 0; i < Conditions.Count; i++)
			{
				if (wizardEvent.AppliesTo(Conditions[i]) == true)
				{
					Deactivate();
					nextStepId = NextSteps[i];
					return true;
				}
			}
			nextStepId = -1;
			return false;
		}

		internal bool TryCancel(WizardManager.Event wizardEvent)
		{
			return wizardEvent.AppliesTo(CancelCondition);
		}

		internal bool TryFinish(WizardManager.Event wizardEvent)
		{
			return wizardEvent.AppliesTo(FinishCondition);
		}

		/// <summary>
		/// Returns an empty string when the state is missing or the step is not active, so only the
		/// active step supplies a track.
		/// </summary>
		internal string GetSounTrackName()
		{
			if (State == null || Active == false)
				return string.Empty;

			return State.SounTrack;
		}

		/// <summary>
		/// Repeated calls do nothing while the step is active. Active is set even when
		/// OpenPopupIfNeed decides to show nothing.
		/// </summary>
		public void Activate()
		{
			if (Active)
				return;

			if (State.AlternativeMod)
			{
				// Closes the manager's popup synchronously before opening WizardPopup2 with the
				// unlocalized State, so the two popups are not shown together.
				SingletonBehavior<WizardManager>.Instance.Popup.CloseSync();
				AppViewModel.Popups.Open(PopupType.WizardPopup2, State);
			}
			else
			{
				OpenPopupIfNeed();
			}
			Active = true;
		}

		private void OpenPopupIfNeed ()
		{
			// Returns without showing anything unless at least one pointer, arrow, shade, lock or
			// assistant flag is set, so a step with text only opens no popup.
			if (State.ShowArrow == false
				&& State.ShowPointer == false
                && State.ShowFullShade == false
                && State.LockUi == false
				&& State.ShowBigAssistant == false
				&& State.ShowSmallAssistant == false
				&& State.ShowPointer == false
				&& State.ShowPointingShade == false)
				return;

			SingletonBehavior<WizardManager>.Instance.Popup.OpenSync (CopyState());
		}

		/// <summary>
		/// Builds a copy so that localizing Text and ExtraText does not overwrite the serialized
		/// keys in State. Null or empty keys become empty strings.
		/// </summary>
		private WizardStepUIState CopyState ()
		{
			var state = new WizardStepUIState
			{
				Text = string.IsNullOrEmpty (State.Text) == false ? Localizer.Instance.Localize (State.Text) : string.Empty,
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
				SounTrack = State.SounTrack,
				ShowExtraText = State.ShowExtraText,
				ExtraText = string.IsNullOrEmpty (State.ExtraText) == false ? Localizer.Instance.Localize (State.ExtraText) : string.Empty
			};
			return state;
		}

		/// <summary>
		/// Closes both popups whichever one Activate opened, then clears Active so the step can be
		/// activated again.
		/// </summary>
		public void Deactivate()
		{
			if (Active == false)
				return;

			AppViewModel.Popups.CloseSync(PopupType.WizardPopup2);
			SingletonBehavior<WizardManager>.Instance.Popup.CloseSync();
			Active = false;
		}
	}
}

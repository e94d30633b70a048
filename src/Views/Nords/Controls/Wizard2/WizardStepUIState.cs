/*
 * Serializable text, flags, arrow type and soundtrack describing how a wizard step is shown;
 * BlocksScreen derives whether the step covers the screen.
 */
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Common.Misc.Attributes;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2
{
	[UsedImplicitly]
	[System.Serializable]
	public class WizardStepUIState
	{
		[UsedImplicitly] public string Text;
		[UsedImplicitly] public bool LockUi;
		[UsedImplicitly] public bool AllowBlockerAcceptClicks;
		[UsedImplicitly] public bool ShowPointingShade;
		[UsedImplicitly] public bool ShowPointer;
		[UsedImplicitly] public bool ShowFullShade;
		[UsedImplicitly] public bool ShowArrow;
		[UsedImplicitly] public bool ShowBigAssistant;
		[UsedImplicitly] public bool ShowSmallAssistant;
		[UsedImplicitly] public bool ShowCloseButton;
		[UsedImplicitly] public bool ShowNextButton;
		[UsedImplicitly] public bool ShowSkipButton;
		[UsedImplicitly] public bool AlternativeMod;
		/// <summary>
		/// Stored as an int; the attribute names WizardArrowTypes as the enum tied to this integer.
		/// </summary>
		[UsedImplicitly][EnumForInteger("WizardArrowTypes")] public int Arrow;
		[UsedImplicitly] public bool ResumePoint;
		[UsedImplicitly] public string SounTrack;

		public bool BlocksScreen
		{
			// True if LockUi, full shade, either assistant, pointing shade or AlternativeMod is
			// set; pointer, arrow or buttons alone leave it false.
			get { return LockUi || ShowFullShade || ShowBigAssistant || ShowSmallAssistant || ShowPointingShade || AlternativeMod; }
		}
	}

}

/*
 * Steers a target wizard from a bound boolean. When the value changes while the object is active,
 * any pending wait is stopped and WaitForWizard waits briefly for an active wizard. MakeCall then
 * jumps to TutorialCompleted, closes the popup, does nothing, or forces Recommended (for false) or
 * Reward (for true). The bound recommended-quest and tutorial-state flags feed that choice.
 */
using System.Collections;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Extensions.Layouts.Virtual;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Helpers
{
	public class QuestsWizardHelepr : BooleanBinding
	{
		/// <summary>
		/// With no wizard, count becomes 1 and one frame is yielded; on the next check it becomes
		/// 2, meets the limit and stops. So the call waits at most one frame.
		/// </summary>
		private const int WaitingLimit = 2;

		public BindingPath RecommendedQuestPath;
		public BindingPath TutorialState;

		public VirtualLayoutController VirtualController;

		private Property<bool> _propertyForRecommended;
		private Property<bool> _propertyForTutorial;

		[Header("Target wizard")]
		[Space(2f)] [WizardEnumsHelpers.WizardIdAsInt]
		public int TargetWizard;

		[Space(2f)] [Header("Steps for force call")] [WizardEnumsHelpers.WizardStepIdAsInt]
		public int TutorialCompleted;

		[WizardEnumsHelpers.WizardStepIdAsInt]
		public int Recommended;

		[WizardEnumsHelpers.WizardStepIdAsInt]
		public int Reward;

		private Coroutine _coroutine;

		protected override void RegisterPaths()
		{
			base.RegisterPaths();
			RegisterPath(ref RecommendedQuestPath);
			RegisterPath(ref TutorialState);
		}

		protected override void Bind()
		{
			base.Bind();

			_propertyForRecommended = this.FindProperty<bool>(RecommendedQuestPath);
			_propertyForTutorial = this.FindProperty<bool>(TutorialState);
		}

		protected override void OnEnabled()
		{
			base.OnEnabled();

			// ApplyNewValue skips values that arrive while the object is inactive, so the change
			// handling runs once more here on enable.
			OnChange();
		}

		protected override void Unbind()
		{
			// Stops a pending wait so that no call reaches the wizard after the properties are
			// cleared.
			if (_coroutine != null)
				StopCoroutine(_coroutine);

			base.Unbind();

			_propertyForRecommended = null;
			_propertyForTutorial = null;
		}
		
		protected override void ApplyNewValue(bool newValue)
		{
			if (_coroutine != null)
				StopCoroutine(_coroutine);

			if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
				return;

			_coroutine = StartCoroutine(WaitForWizard(newValue));
		}

		private IEnumerator WaitForWizard(bool value)
		{
			int count = 0;

			while (!SingletonBehavior<WizardManager>.Instance.HasActiveWizard)
			{
				if (++count >= WaitingLimit)
					yield break;
				
				yield return null;
			}

			MakeCall(value);
		}

		/// <summary>
		/// The rules are checked in order and the first match wins. For example, true on the target
		/// wizard skips the tutorial and recommended rules, since both need false. It then forces
		/// Reward when IndexStart is 0 or 1, and makes no call at 2 or more.
		/// </summary>
		private void MakeCall(bool value)
		{
			//if wizard of another type
			if (SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId == TutorialCompleted ||
			    SingletonBehavior<WizardManager>.Instance.ActiveWizardId != TargetWizard)
				return;

			//if quest wasn't completed and trying to close it - force complete jump
			if (_propertyForTutorial != null && _propertyForTutorial.Value && !value)
			{
				SingletonBehavior<WizardManager>.Instance.MakeForceStepCall(TutorialCompleted, true);
				return;
			}

			//if quest is closing but not recommended - close wizard
			if (!value && _propertyForRecommended != null && !_propertyForRecommended.Value)
			{
				SingletonBehavior<WizardManager>.Instance.Popup.CloseSync();
				return;
			}

			//if quest is opening and scrolled - don't close it
			if (value && VirtualController.Layout.IndexStart > 1)
				return;

			//if just static closing - regular call for recommended or reward
			SingletonBehavior<WizardManager>.Instance.MakeForceStepCall(!value ? Recommended : Reward, true);
		}
	}
}

/*
 * When one of its steps runs, arms this element and, unless AllowOnlyClick is set, points the
 * wizard popup at Target. A later click then completes the active step, unless DenyClick is set.
 * Disabling disarms it.
 */
using System;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Popups;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2.Clients
{
	public class WizardPopupActiveElement : WizardStepClient
	{
		public GameObject Target;
		public Boolean AllowOnlyClick;
		public Boolean DenyClick;
		private Boolean _targetSet;

		protected override void OnDisabled()
		{
			_targetSet = false;
		}

		protected void OnClick()
		{
			// Clicks before the step runs, or after a disable, are ignored.
			if (this.DenyClick || !this._targetSet) {
				return;
			}

			WizardManager2.Instance.MakeExplicitCall(WizardManager2.Instance.ActiveWizardStepId);
		}

		protected override void RunImplementation(System.Action callback)
		{
			this._targetSet = true;
			if (AllowOnlyClick) {
				return;
			}

			NordsWizardPopup.SetTarget(Target, Vector3.zero, 1f);
		}
	}
}

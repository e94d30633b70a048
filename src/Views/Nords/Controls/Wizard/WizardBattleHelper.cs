/*
 * When the battle controller reports the end of a battle, waits two seconds and then makes an
 * explicit wizard manager call for the active wizard step. It listens only between OnEnable and
 * OnDisable.
 */
using System.Collections;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Controls.Wizard;
using UnityEngine;
using BattleController = Assets.Views.Base.Common.Animations.BattleController;

namespace Assets.Views.Nords.Controls.Wizard
{
	public class WizardBattleHelper : MonoBehaviour
	{
		public BattleController Controller;

		protected void OnEnable()
		{
			Controller.OnBattleFinished += HandleBattleFinish;
		}

		protected void OnDisable()
		{
			Controller.OnBattleFinished -= HandleBattleFinish;
		}

		private void HandleBattleFinish()
		{
			StartCoroutine(HandleWithDelay());
		}

		private IEnumerator HandleWithDelay()
		{
			yield return new WaitForSeconds(2.0f);
			// The step id is read after the delay, so a step change during the wait is used.
			SingletonBehavior<WizardManager>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId);
		}
	}
}

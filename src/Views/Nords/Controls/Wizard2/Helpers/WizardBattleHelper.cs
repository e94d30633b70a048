/*
 * Two seconds after the assigned BattleController reports a finished battle, asks WizardManager2
 * for an explicit call on whatever wizard step is active at that moment. The battle event is
 * subscribed only while the component is enabled.
 */
using System.Collections;
using Assets.Views.Base.Common.Animations;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2.Helpers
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
            yield return new WaitForSeconds(2);
            // The step id is read after the delay, not at the moment the battle ended.
            SingletonBehavior<WizardManager2>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepId);
        }
    }
}

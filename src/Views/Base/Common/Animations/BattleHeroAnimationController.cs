/*
 * Drives a battle hero's Animator by writing a three-value enum to its integer "State" parameter:
 * Idle is 0, Win 1 and Fail 2. The Animator is looked up lazily, so a state can be set before
 * Unity runs Start.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Animations
{
    public class BattleHeroAnimationController : MonoBehaviour
    {
        [HideInInspector]
        public Animator Animator;
        private const string StatePropertyName = "State";

        public enum AnimationState
        {
            Idle = 0,
            Win,
            Fail
        }

        public void SetState(AnimationState state)
        {
            // Start is called here to fill Animator on demand, so SetState works straight after
            // the hero is instantiated, before Unity's own Start has run.
            Start();

            if (Animator)
            {
                Animator.SetInteger(StatePropertyName, (int)state);
            }
        }

        protected void Start()
        {
            if (!Animator)
            {
                Animator = GetComponent<Animator>();
            }
        }

        protected void OnAction()
        {
            SetState(AnimationState.Idle);
        }
    }
}

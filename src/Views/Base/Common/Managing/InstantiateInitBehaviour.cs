/*
 * Base behaviour that registers with InstantiateInitController each time it is enabled, then calls
 * OnEnabling. OnStarting runs once, from either Unity's Start or the controller's InstantiateInit
 * call, whichever comes first.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Managing {
    public abstract class InstantiateInitBehaviour:MonoBehaviour, IInstantiateInitable {
        protected bool IsStarted { get; private set; }

        protected InstantiateInitBehaviour() {
            
        }

        protected void OnEnable() {
            InstantiateInitController.AddToInit(this);
            OnEnabling();
        }

        /// <summary>
        /// The IsStarted guard keeps a later Start call from repeating the work once
        /// InstantiateInit has run it.
        /// </summary>
        protected void Start() {
            if(IsStarted)
                return;

            IsStarted = true;
            OnStarting();
        }

        void IInstantiateInitable.InstantiateInit() {
            Start();
        }

        protected virtual void OnEnabling() {
        }

        protected virtual void OnStarting() {
        }    
    }
}

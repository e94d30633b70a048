namespace Assets.Views.Base.Common.Initialization
{
    using UnityEngine;

    /// <summary>
    /// Старт этого класса вызывается из контроллера InstantiateInitController после инстанцирования
    /// всего связаного дочернего дерева
    /// Предназначен для возможности выполнения действий требующих готовой иерархии дочерних объектов компонента
    /// Из контроллера после старта всех геймобъектов ведется отложенный вызов счтартованных ранее родителей,
    /// что бы полная иерархия объектов была уже созданой к моменту срабатывания стартов
    /// </summary>
    public abstract class InstantiateInitBehaviour : MonoBehaviour, IInstantiateInitable
    {
        /// <summary>
        /// Ensures OnStarting runs once, whichever comes first: Unity's Start or the controller's
        /// InstantiateInit.
        /// </summary>
        protected bool IsStarted { get; private set; }

        void IInstantiateInitable.InstantiateInit()
        {
            this.Start();
        }

        protected void OnEnable()
        {
            // Re-registers on every enable. Repeated InstantiateInit calls after the first are
            // no-ops thanks to IsStarted.
            InstantiateInitController.AddToInit(this);
            this.OnEnabling();
        }

        protected void Start()
        {
            if (this.IsStarted)
            {
                return;
            }

            // Set before OnStarting, so a nested call from inside it returns early.
            this.IsStarted = true;
            this.OnStarting();
        }

        protected virtual void OnEnabling()
        {
        }

        protected virtual void OnStarting()
        {
        }
    }
}

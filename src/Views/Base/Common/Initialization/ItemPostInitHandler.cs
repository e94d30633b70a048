namespace Assets.Views.Base.Common.Initialization
{
    using UnityEngine;

    /// <summary>
    /// Помощник для обработки объектов загруженных контроллером потомков ItemPostInitController
    /// Объекты в контроллере загружаются из префабов и после каждой генерации испускают событие
    /// Данный класс подписывается на это событие и можнт применять к перехваченному объекту все
    /// необходимые превращения
    /// </summary>
    public abstract class ItemPostInitHandler : MonoBehaviour
    {
        private IItemPostInitProvider _provider;

        protected abstract void InitItem(GameObject go);

        protected void Awake()
        {
            // The provider is looked up once. Without one, this handler never initializes
            // anything.
            this._provider = this.GetProvider();
        }

        protected void OnEnable()
        {
            if (this._provider != null)
            {
                // Items created before enabling are handled here and later ones through the event.
                // InitItem can therefore run again on the same object after each re-enable, so it
                // must be repeatable.
                foreach (var obj in this._provider.GetExistingObjects())
                {
                    this.InitItem(obj);
                }

                this._provider.ItemPostInit += this.InitItem;
            }
        }

        protected void OnDisable()
        {
            if (this._provider != null)
            {
                // Items created while disabled are picked up by GetExistingObjects on the next
                // OnEnable.
                this._provider.ItemPostInit -= this.InitItem;
            }
        }

        /// <summary>
        /// By default the provider must sit on the same GameObject. Override to find it elsewhere.
        /// </summary>
        protected virtual IItemPostInitProvider GetProvider()
        {
            return this.GetComponent(typeof(IItemPostInitProvider)) as IItemPostInitProvider;
        }
    }
}

namespace Assets.Views.Base.Common.Misc
{
    /// <summary>
    /// Пересылает событие OnPreEnable и OnPreDisable
    /// </summary>
    public interface IActivatingPreEvent
    {
        /// <summary>
        /// Вызывается перед OnEnable
        /// </summary>
        void OnPreEnable();

        /// <summary>
        /// Вызывается перед OnDisable
        /// </summary>
        void OnPreDisable();
    }
}

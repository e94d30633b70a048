namespace Assets.Views.Base.Common.Bindings.Core
{
    /// <summary>
    /// Описывает направление изменения биндинга.
    /// </summary>
    public enum BindingDirection
    {
        /// <summary>
        /// При изменении контекста меняется вид и наоборот.
        /// </summary>
        TwoWay = 0,

        /// <summary>
        /// При обновлении аккумулированного потока событий контекст меняет вид.
        /// </summary>
        ModelToViewOnly = 1,

        /// <summary>
        /// При запуске валидатора вида идет обновление контекста (Может быть как вызвано пользовательским действием, так и нет).
        /// </summary>
        ViewToModelOnly = 2
    }
}

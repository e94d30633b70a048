namespace Assets.Views.Base.Common.Animations
{
    /// <summary>
    /// Обработчик анимации закрытия и открытия форм.
    /// </summary>
    public interface IAnimationFormHandler
    {
        /// <summary>
        /// Старт анимации.
        /// </summary>
        void StartAnimation();

        /// <summary>
        /// Конец анимации.
        /// </summary>
        void EndAnimation();
    }
}

namespace Assets.Views.Base.Common.Bindings.Commands
{
    /// <summary>
    /// Интерфейс для эмитации клика по нажатию кнопок.
    /// </summary>
    public interface IUIClick
    {
        /// <summary>
        /// Вызов метод на клик.
        /// </summary>
        void Click();
    }
}

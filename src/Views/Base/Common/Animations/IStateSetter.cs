namespace Assets.Views.Base.Common.Animations
{
    /// <summary>
    /// Установщик состояния для AnimationController
    /// </summary>
    public interface IStateSetter
    {
        /// <summary>
        /// Установка состояния анимации
        /// </summary>
        /// <param name="state">Номер состояния</param>
        void SetState(int state);
    }
}

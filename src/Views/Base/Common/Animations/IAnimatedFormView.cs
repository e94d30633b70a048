using Assets.ViewModel.Base.Common.Navigation;
using UnityEngine;


namespace Assets.Views.Base.Common.Animations
{
    /// <summary>
    /// Интерфейс для NGUI форм которы анимируются перед закрытием и открытием.
    /// </summary>
    public interface IAnimatedFormView : IAnimatedForm, IAnimationFormHandler
    {
        /// <summary>
        /// Установка положения и размера поверхности формы в которую может встать форма.
        /// </summary>
        /// <param name="position">Позиция поверхности.</param>
        /// <param name="size">Размер поверхности.</param>
        void SetSides(Vector2 position, Vector2 size);
    }
}

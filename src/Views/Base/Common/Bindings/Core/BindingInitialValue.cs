using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings;


namespace Assets.Views.Base.Common.Bindings.Core
{
    /// <summary>
    /// Определяет начальное значение для контекста.
    /// </summary>
    public enum BindingInitialValue
    {
        /// <summary>
        /// Взять значение из модели.
        /// </summary>
        TakeFromModel = 0,

        /// <summary>
        /// Взять значнение с вида.
        /// </summary>
        TakeFromView
    }
}

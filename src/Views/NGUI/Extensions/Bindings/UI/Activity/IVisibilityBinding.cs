namespace Assets.Views.NGUI.Extensions.Bindings.UI.Activity
{
    public interface IVisibilityBinding
    {
        bool Visible { get; } // Присутствие надписи на экране
        bool ObjectVisible { get; } // Активность объекта
        bool ComponentVisible { get; } // Активность компонента надписи

        /// <summary>
        /// Parameterless, so it signals the parent without passing any state.
        /// </summary>
        void InvalidateParent();
    }
}

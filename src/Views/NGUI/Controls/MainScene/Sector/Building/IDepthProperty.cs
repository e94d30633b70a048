namespace Assets.Views.NGUI.Controls.MainScene.Sector.Building
{
    /// <summary>
    /// Интерфейс для контроля слоя отображения объекта.
    /// </summary>
    public interface IDepthProperty
    {
        /// <summary>
        /// Уровень объекта.
        /// </summary>
        int Depth { get; set; }
    }
}

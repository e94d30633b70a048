using System.Collections.ObjectModel;
using Assets.Views.NGUI.Extensions.Cameras;
using UnityEngine;


namespace Assets.Views.NGUI.Controls.MainScene.Sector.Building
{
    /// <summary>
    /// Интерфейс, описывающий менеджер сектора.
    /// </summary>
    public interface ISectorManager
    {
        /// <summary>
        /// Перетаскиваемая камера.
        /// </summary>
        DragCamera DragCamera { get; }

        /// <summary>
        /// Префабы описателей здания.
        /// </summary>
        ReadOnlyCollection<GameObject> BuildingDetailsTemplates { get; }

        /// <summary>
        /// Размер одного сектора (если смотреть сначала).
        /// </summary>
        Vector2 SectorSize { get; }

        /// <summary>
        /// Смещение слотов зданий внути сектора.
        /// </summary>
        Vector2 SlotsOffset { get; }

        /// <summary>
        /// Включена анимация или нет.
        /// </summary>
        bool AnimationEnabled { get; }
    }
}

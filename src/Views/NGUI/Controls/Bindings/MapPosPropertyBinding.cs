using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    /// <summary>
    /// Биндинг позиции, использует контекст карты
    /// Позиция объекта получается путем конвертации в локальные координаты относительно текущего виртуального центра
    /// </summary>
    [AddComponentMenu("Braredex/Binding/MapPosProperty Binding")]
    public class MapPosPropertyBinding : Binding
    {
        /// <summary>
        /// Позиция На сцене
        /// </summary>
        protected Property<MapPosStruct> Position;
        /// <summary>
        /// Размер ячейки карты
        /// </summary>
        public int CellSize;

        /// <summary>
        /// Subscribes only when Path resolves to a MapPosStruct property, so OnChange runs only
        /// once Position is set.
        /// </summary>
        protected override void Bind()
        {
            Position = FindProperty<MapPosStruct>(Path);
            if (Position == null)
            {
                return;
            }
            Position.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref Position);
        }

        protected override void OnChange()
        {
            // The position is converted relative to the current virtual map centre, so it is
            // recomputed only when the property changes and not when the centre moves. CellSize is
            // used for both axes, giving square cells.
            gameObject.transform.localPosition =
                SingletonBehavior<GlobalMapUtils>.Instance.ConvertToRealPositionVirtual
                (Position.Value, new Vector2(CellSize, CellSize));

            base.OnChange();
        }
    }
}
